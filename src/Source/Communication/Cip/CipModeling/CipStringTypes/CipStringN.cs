/*
 * Holds a string as a character size, a character count and the raw content bytes. It converts
 * these to and from a layout of two 16-bit header fields followed by CharCount times CharSize
 * content bytes.
 */
using System.Collections.Generic;
using System.Linq;
using Zallanex.CIPLibrary.Communication.Cip.Util;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipStringTypes
{
    public class CipStringN : CipStringBase
    {
        public CipStringN()
        {
            CharSize = 0;
            CharCount = 0;
            StringContentBytes = new byte[0];
            Text = string.Empty;
        }

        public static CipStringN DecodeString(byte[] binaryData, out int consumedByteCount)
        {
            var cipString = new CipStringN();
            var currentIndex = 0;

            // Each header field takes two bytes, as the index steps show. With CharSize 2 and
            // CharCount 3, six content bytes follow and consumedByteCount comes out as 10.
            cipString.CharSize = BitOperations.ToUInt16(binaryData, currentIndex);
            currentIndex += 2;

            cipString.CharCount = BitOperations.ToUInt16(binaryData, currentIndex);
            currentIndex += 2;

            // GetRange throws ArgumentException when the array holds fewer bytes than the header
            // declares. Text keeps the constructor's empty value, because only the header and byte
            // fields are filled.
            cipString.StringContentBytes = binaryData.ToList().GetRange(currentIndex, cipString.CharCount * cipString.CharSize).ToArray();
            currentIndex += cipString.StringContentBytes.Length;

            consumedByteCount = currentIndex;

            return cipString;
        }

        public override byte[] EncodeString()
        {
            var resultingValuesInBinary = new List<byte>();

            resultingValuesInBinary.AddRange(BitOperations.FromUInt16(CharSize));

            resultingValuesInBinary.AddRange(BitOperations.FromUInt16(CharCount));

            // The content is written as stored, so StringContentBytes must hold CharCount times
            // CharSize bytes for a later decode to match the header.
            resultingValuesInBinary.AddRange(StringContentBytes);

            return resultingValuesInBinary.ToArray();
        }

        public override object Clone()
        {
            // The byte array is cloned, so the copy's content bytes are a separate array from this
            // instance's.
            return new CipStringN {CharSize = CharSize,
                                   CharCount = CharCount,
                                   StringContentBytes = (byte[]) StringContentBytes.Clone(),
                                   Text = string.Copy(Text)};
        }
    }
}
