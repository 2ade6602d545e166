/*
 * Models a SHORT_STRING: one length byte followed by that many ASCII characters, one byte each.
 * The constructors fill the base fields directly. DecodeString parses this layout from offset 0
 * and reports the bytes it consumed, and EncodeString writes the same layout back out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipStringTypes
{
    public class CipShortString : CipStringBase
    {
        /// <summary>
        /// Each character takes one byte, which is why the byte count of the content equals
        /// CharCount.
        /// </summary>
        public const ushort CharSizeOfShortString = 1;


        public CipShortString()
        {
            CharSize = CharSizeOfShortString;
            CharCount = 0;
            StringContentBytes = new byte[0];
            Text = string.Empty;
        }

        /// <summary>
        /// CharCount comes from the .NET string length. Characters outside ASCII are turned into
        /// '?' by the ASCII encoding.
        /// </summary>
        public CipShortString(string stringContent)
            : this()
        {
            CharCount = (ushort) stringContent.Length;
            StringContentBytes = Encoding.ASCII.GetBytes(stringContent);
            Text = stringContent;
        }


        public static CipShortString DecodeString(byte[] binaryData, out int consumedByteCount)
        {
            var cipString = new CipShortString();
            var offset = 0;

            // The length byte itself must be present.
            if (binaryData.Length < 1)
            {
                throw new ApplicationException("Invalid size of byte array.");
            }

            cipString.CharCount = binaryData[offset];
            offset = offset + 1;

            // The array must hold the length byte plus CharCount bytes. For example,
            // {3,'A','B','C'} needs 1 + 3 = 4 bytes, decodes to "ABC" and reports 4 consumed. Any
            // bytes after that are ignored.
            if (binaryData.Length < 1 + cipString.CharCount * cipString.CharSize)
            {
                throw new ApplicationException("Invalid size of byte array.");
            }

            cipString.StringContentBytes = binaryData.ToList().GetRange(offset, cipString.CharCount * cipString.CharSize).ToArray();
            cipString.Text = Encoding.ASCII.GetString(cipString.StringContentBytes);
            offset = offset + cipString.StringContentBytes.Length;

            consumedByteCount = offset;
            return cipString;
        }

        public override byte[] EncodeString()
        {
            var encodedData = new List<byte>();
            // CharCount is written as a single byte, matching the one length byte that
            // DecodeString reads.
            encodedData.Add((byte)CharCount);
            encodedData.AddRange(StringContentBytes);

            return encodedData.ToArray();
        }


        /// <summary>
        /// Returns only the value of the length byte, which excludes the length byte itself. For
        /// {3,'A','B','C'} this gives 3, while DecodeString consumes 4.
        /// </summary>
        public static int GetByteCount(byte[] binaryData)
        {
            return binaryData[0];
        }


        /// <summary>
        /// Copies the content bytes and the text so the clone shares no array with the original.
        /// </summary>
        public override object Clone()
        {
            return new CipShortString
            {
                CharSize = CharSize,
                CharCount = CharCount,
                StringContentBytes = (byte[])StringContentBytes.Clone(),
                Text = string.Copy(Text)
            };
        }
    }
}
