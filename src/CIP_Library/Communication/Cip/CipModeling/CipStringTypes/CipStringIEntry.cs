/*
 * Models one entry of a CIP international string: three language bytes, a byte naming which string
 * structure follows, a 16-bit character set, and then the nested string itself. DecodeString reads
 * this six-byte header and hands the rest of the buffer to the decoder of the matching string
 * class. EncodeString writes the same fields in the same order, so the two round-trip. The factory
 * methods set the language bytes together with a consistent structure byte, character set and
 * string class, and Clone deep-copies the nested string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zallanex.CIPLibrary.Communication.Cip.Util;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipStringTypes
{
    public class CipStringIEntry : ICloneable
    {
        /// <summary>
        /// Private, so instances come only from DecodeString, the factory methods and Clone. The
        /// defaults mirror FromEnglishAscii with an empty string, and each of those callers
        /// overwrites them.
        /// </summary>
        private CipStringIEntry()
        {
            LanguageChar1 = Encoding.ASCII.GetBytes("e")[0];
            LanguageChar2 = Encoding.ASCII.GetBytes("n")[0];
            LanguageChar3 = Encoding.ASCII.GetBytes("g")[0];
            CharStringStruct = (byte)CipAttributeDataType.STRING;
            CharSet = CipCharacterSet.ISO_8859_1_1987;
            InternationalString = new CipString1(string.Empty);
        }

        #region public properties

        public byte LanguageChar1 { get; set; }
        public byte LanguageChar2 { get; set; }
        public byte LanguageChar3 { get; set; }
        public byte CharStringStruct { get; set; }
        public CipCharacterSet CharSet { get; set; }
        /// <summary>
        /// Its concrete class must agree with CharStringStruct, because DecodeString picks the
        /// decoder from that byte while EncodeString just calls the nested string's own encoder.
        /// </summary>
        public CipStringBase InternationalString { get; set; }

        #endregion

        #region public methods

        public static CipStringIEntry DecodeString(byte[] binaryData, out int consumedByteCount)
        {
            CipStringIEntry cipStringIEntry = new CipStringIEntry();
            int pos = 0;

            //first three bytes are language encoding (specified in ISO639, word code)
            cipStringIEntry.LanguageChar1 = binaryData[pos];
            pos += 1;
            cipStringIEntry.LanguageChar2 = binaryData[pos];
            pos += 1;
            cipStringIEntry.LanguageChar3 = binaryData[pos];
            pos += 1;

            //charstring structure
            cipStringIEntry.CharStringStruct = binaryData[pos];
            pos += 1;

            //character set
            cipStringIEntry.CharSet = (CipCharacterSet) BitOperations.ToUInt16(binaryData, pos);
            pos += 2;

            //the rest is the string binary data
            byte[] stringIEntryData = binaryData.ToList().GetRange(6, binaryData.Length - 6).ToArray();
            int consumedStringBytes;
            // The structure byte is compared with the CIP data type codes. A value matching none
            // of the four string types throws, so unknown structures are never skipped.
            switch (cipStringIEntry.CharStringStruct)
            {
                case (byte)CipAttributeDataType.SHORT_STRING:
                    cipStringIEntry.InternationalString = CipShortString.DecodeString(stringIEntryData,
                                                                                      out consumedStringBytes);
                    break;
                case (byte)CipAttributeDataType.STRING:
                    cipStringIEntry.InternationalString = CipString1.DecodeString(stringIEntryData,
                                                                                  out consumedStringBytes);
                    break;
                case (byte)CipAttributeDataType.STRING2:
                    cipStringIEntry.InternationalString = CipString2.DecodeString(stringIEntryData,
                                                                                  out consumedStringBytes);
                    break;
                case (byte)CipAttributeDataType.STRINGN:
                    cipStringIEntry.InternationalString = CipStringN.DecodeString(stringIEntryData,
                                                                                  out consumedStringBytes);
                    break;
                default:
                    throw new Exception("Unknown character string structure in the CIP STRINGI.");
            }
            // The total consumed is the 6-byte header plus the nested string's bytes. For example,
            // a STRING2 holding two characters adds 2 + 4, giving 12.
            pos += (consumedStringBytes);
            consumedByteCount = pos;

            return cipStringIEntry;
        }

        public static CipStringIEntry FromEnglishAscii(string englishAscii)
        {
            return new CipStringIEntry
            {
                LanguageChar1 = Encoding.ASCII.GetBytes("e")[0],
                LanguageChar2 = Encoding.ASCII.GetBytes("n")[0],
                LanguageChar3 = Encoding.ASCII.GetBytes("g")[0],
                CharStringStruct = (byte)CipAttributeDataType.STRING,
                CharSet = CipCharacterSet.ISO_8859_1_1987,
                InternationalString = new CipString1(englishAscii)
            };
        }

        public static CipStringIEntry FromChineseUnicode(string chineseUnicode)
        {
            return new CipStringIEntry
            {
                LanguageChar1 = Encoding.ASCII.GetBytes("z")[0],
                LanguageChar2 = Encoding.ASCII.GetBytes("h")[0],
                LanguageChar3 = Encoding.ASCII.GetBytes("o")[0],
                CharStringStruct = (byte)CipAttributeDataType.STRING2,
                CharSet = CipCharacterSet.ISO_10646_UCS_2,
                InternationalString = new CipString2(chineseUnicode)
            };
        }

        public static CipStringIEntry FromJapaneseUnicode(string japaneseUnicode)
        {
            return new CipStringIEntry
            {
                LanguageChar1 = Encoding.ASCII.GetBytes("j")[0],
                LanguageChar2 = Encoding.ASCII.GetBytes("p")[0],
                LanguageChar3 = Encoding.ASCII.GetBytes("n")[0],
                CharStringStruct = (byte)CipAttributeDataType.STRING2,
                CharSet = CipCharacterSet.ISO_10646_UCS_2,
                InternationalString = new CipString2(japaneseUnicode)
            };
        }

        public byte[] EncodeString()
        {
            var buffer = new List<byte>();
            buffer.Add(LanguageChar1);
            buffer.Add(LanguageChar2);
            buffer.Add(LanguageChar3);
            buffer.Add(CharStringStruct);
            // The character set is written as its 16-bit enum value in CIP byte order, matching
            // the ToUInt16 read in DecodeString.
            buffer.AddRange(BitOperations.FromUInt16((ushort) CharSet));
            buffer.AddRange(InternationalString.EncodeString());

            return buffer.ToArray();
        }

        #endregion

        #region ICloneable

        public object Clone()
        {
            var clonedInstance = new CipStringIEntry
            {
                LanguageChar1 = LanguageChar1,
                LanguageChar2 = LanguageChar2,
                LanguageChar3 = LanguageChar3,
                CharStringStruct = CharStringStruct,
                CharSet = CharSet,
                InternationalString = (CipStringBase) InternationalString.Clone()
            };

            return clonedInstance;
        }

        #endregion
    }
}
