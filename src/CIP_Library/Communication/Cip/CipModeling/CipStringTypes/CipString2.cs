/*
 * Represents a CIP string of two-byte characters: a 16-bit character count followed by the UTF-16
 * little-endian bytes of the text. The constructor taking a string fills the count, the bytes and
 * Text together, and DecodeString rebuilds all three from a buffer. EncodeString writes the count
 * and the stored bytes back, so Text is not consulted when encoding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zallanex.CIPLibrary.Communication.Cip.Util;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipStringTypes
{
    public class CipString2 : CipStringBase
    {
        public const UInt16 CharSizeOfString2 = 2;

        public CipString2()
        {
            CharSize = CharSizeOfString2;
            CharCount = 0;
            StringContentBytes = new byte[0];
            Text = string.Empty;
        }

        public CipString2(string stringContent) : this()
        {
            // CharCount is the number of UTF-16 code units, and each unit takes two bytes; for
            // example "AB" gives a count of 2 and content bytes 41 00 42 00.
            CharCount = (UInt16)stringContent.Length;
            StringContentBytes = Encoding.Unicode.GetBytes(stringContent);
            Text = stringContent;
        }

        #region public static methods

        public static CipString2 DecodeString(byte[] binaryData, out int consumedByteCount)
        {
            var cipString = new CipString2();
            int pos = 0;

            if (binaryData.Length < 2)
            {
                throw new ApplicationException("Invalid size of byte array.");
            }

            cipString.CharCount = BitOperations.ToUInt16(binaryData, pos);
            pos += 2;
            // The buffer must hold the 2-byte count prefix plus CharCount*2 content bytes. For a
            // count of 2 that is 6 bytes; any bytes past them are ignored and not counted as
            // consumed.
            if (binaryData.Length < (2 + cipString.CharCount * cipString.CharSize))
            {
                throw new ApplicationException("Invalid size of byte array.");
            }

            cipString.StringContentBytes = binaryData.ToList().GetRange(pos, cipString.CharCount * cipString.CharSize).ToArray();
            cipString.Text = Encoding.Unicode.GetString(cipString.StringContentBytes);

            pos += cipString.StringContentBytes.Length;
            consumedByteCount = pos;
            return cipString;
        }

        #endregion

        #region class overwrites

        public override byte[] EncodeString()
        {
            var buffer = new List<byte>();

            //count of characters is 16 bit
            buffer.AddRange(BitOperations.FromUInt16(CharCount));

            //charactes of string
            buffer.AddRange(StringContentBytes);

            return buffer.ToArray();
        }

        /// <summary>
        /// This methods returns the amount of bytes occupied by a CIP string.
        /// </summary>
        /// <value>The amount of bytes occupied by a CIP string.</value>
        public static int GetByteCount(byte[] binaryData)
        {
            // Returns only the content length, without the 2-byte count prefix; a prefix of 02 00
            // gives 4.
            return BitOperations.ToUInt16(binaryData, 0) * CharSizeOfString2;
        }

        #endregion

        #region Implementation of ICloneable

        public override object Clone()
        {
            var cipString = new CipString2
                                {
                                    CharSize = CharSize,
                                    CharCount = CharCount,
                                    StringContentBytes = (byte[])StringContentBytes.Clone(),
                                    Text = string.Copy(Text)
                                };

            return cipString;
        }

        #endregion
    }
}
