namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipStringTypes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// This class defines a Common Industrial Protocol String Type: CipStringI.
    /// </summary>
    public class CipStringI : ICloneable
    {
        #region public methods

        /// <summary>
        /// CipStringI default constructor. 
        /// </summary>
        public CipStringI()
        {
            this.Number = 0;
            this.Strings = new List<CipStringIEntry>();
        }

        /// <summary>
        /// {type: byte} Number of combined USINT/String pairs
        /// </summary>
        /// <returns></returns>
        public byte Number { get; set; }

        /// <summary>
        /// {type: List<CipStringIEntry>} CIPStringIEntry array. 
        /// </summary>
        /// <returns></returns>
        public List<CipStringIEntry> Strings { get; set; }

        /// <summary>
        /// Decode binary data to CipStringI.
        /// </summary>
        /// <param name="binaryData">{type: byte[]} Raw binary data to be decoded.</param>
        /// <param name="consumedByteCount">
        /// {type: out int} Output parameter, indicated the number of bytes of binary 
        /// data that were decoded into CIPStringI structure.
        /// </param>
        /// <returns>
        /// {type: CipStringI} CipStringI decoded from binary data.
        /// </returns>
        public static CipStringI DecodeString(byte[] binaryData, out int consumedByteCount)
        {
            var res = new CipStringI();

            // Layout: one count byte, then that many entries back to back. An empty binaryData
            // throws on reading the count byte.
            var offset = 0;

            // Decode ByteSize.
            res.Number = binaryData[offset];
            ++offset;
            res.Strings = new List<CipStringIEntry>();

            // Decode BinaryData.
            for (var i = 0; i < res.Number; i++)
            {
                // Move the data to the last of the container.
                var trimedSrcBinaryData = binaryData.ToList().GetRange(offset, binaryData.Length - offset).ToArray();
                // Each entry decoder gets only the bytes from offset onward. It reads from index 0
                // and reports its own length.
                int interConsumedByteCount;
                var cipStringIEntry = CipStringIEntry.DecodeString(trimedSrcBinaryData, out interConsumedByteCount);
                // consumedByteCount is the count byte plus the size of every entry. For example,
                // count 2 with entries of 10 and 12 bytes gives 23.
                offset += interConsumedByteCount;
                res.Strings.Add(cipStringIEntry);
            }

            consumedByteCount = offset;

            return res;
        }

        /// <summary>
        /// Encode this CipStringI object to raw binary data.
        /// </summary>
        /// <returns>
        /// {type: byte[]} Raw binary data converted from this CipStringI object.
        /// </returns>
        public byte[] EncodeString()
        {
            var binaryData = new List<byte>();
            // Number is written as stored, not taken from Strings.Count, so the two must agree for
            // a decode to read back the same entries.
            binaryData.Add(this.Number);
            foreach (var s in this.Strings)
            {
                binaryData.AddRange(s.EncodeString());
            }

            return binaryData.ToArray();
        }

        /// <summary>
        /// Copy this CipStringI object into a new CipStringI object.
        /// </summary>
        /// <returns>
        /// {type: CipStringI} New replicated CipStringI object.
        /// </returns>
        public object Clone()
        {
            var destiny = new CipStringI();
            destiny.Number = this.Number;
            foreach (var value in this.Strings)
            {
                // Null entries stay null in the copy, which keeps the list length and positions
                // unchanged.
                var cipString = value != null ? (CipStringIEntry)value.Clone() : null;
                destiny.Strings.Add(cipString);
            }

            return destiny;
        }

        #endregion public methods
    }
}
