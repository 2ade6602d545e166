/*
 * Represents a one-byte-per-character string, encoded as a 16-bit character count followed by that
 * many ASCII bytes. DecodeString reads that layout and EncodeString writes it back. Text and
 * StringContentBytes are kept together: the constructors and DecodeString set both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Zallanex.CIPLibrary.Communication.Cip.Util;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipStringTypes
{
    public class CipString1:CipStringBase
    {
        public const UInt16 CharSizeOfString1 = 1;

        public CipString1()
        {
            CharSize = CharSizeOfString1;
            CharCount = 0;

            StringContentBytes = new byte[] {};

            Text = string.Empty;
        }
        public CipString1(string stringContent)
            : this()
        {
            CharCount = (UInt16)stringContent.Length;

            // Encoding.ASCII replaces characters outside 7-bit ASCII with '?' in the stored bytes,
            // while Text keeps the original string.
            StringContentBytes = Encoding.ASCII.GetBytes(stringContent);
            Text = stringContent;
        }

        public static CipString1 DecodeString(byte[] binaryData, out int consumedByteCount)
        {
            CipString1 cipString1 = new CipString1();

            int binaryDataIndex = 0;

            if (binaryData.Length < 2) {
                throw new ApplicationException("Invalid size of byte array.");
            }
            // Length
            cipString1.CharCount = BitOperations.ToUInt16(binaryData, binaryDataIndex);
            binaryDataIndex += sizeof(ushort);

            // Content
            if (binaryData.Length < 2 + cipString1.CharCount * cipString1.CharSize) {
                throw new ApplicationException("Invalid size of byte array.");
            }
            // With a count of 3, the check above requires 2 + 3 × 1 = 5 bytes. These lines take
            // indexes 2 to 4 and report 5 consumed, and any later bytes are left for the caller.
            cipString1.StringContentBytes = binaryData.ToList().GetRange(binaryDataIndex, cipString1.CharCount * cipString1.CharSize).ToArray();
            cipString1.Text = Encoding.ASCII.GetString(cipString1.StringContentBytes);
            binaryDataIndex += cipString1.StringContentBytes.Length;

            consumedByteCount = binaryDataIndex;
            return cipString1;
        }

        public override byte[] EncodeString()
        {
            List<byte> attributeData = new List<byte>();

            // Length
            attributeData.AddRange(BitOperations.FromUInt16(CharCount));
            // Content
            attributeData.AddRange(StringContentBytes);

            return attributeData.ToArray();
        }

        public static int GetByteCount(byte[] binaryData)
        {
            // Returns the count prefix, which equals the content byte count only because each
            // character is one byte. The two prefix bytes are not included.
            return BitOperations.ToUInt16(binaryData, 0);
        }

        public override object Clone()
        {
            return new CipString1() {
                CharSize = CharSize,
                CharCount = CharCount,
                StringContentBytes = (byte[])StringContentBytes.Clone(),
                Text = string.Copy(Text)
            };
        }
    }
}
