/*
 * Static helpers convert between raw CIP byte buffers and .NET values, mostly through a single
 * call into BitOperations or into the CIP string and attribute models. Readers of fixed-size
 * values decode from offset 0, so callers pass a buffer that starts at the value. The structure
 * and array readers first decode the attribute's own type description, then decode its value from
 * the bytes that follow. Only a few helpers hold logic of their own: the percent pair scales by
 * 100, and the text readers reorder bytes before decoding characters.
 */
namespace Zallanex.CIPLibrary.Communication.Cip.Util
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Text;
    using CipModeling;
    using CipModeling.CipAttributeTypes;
    using CipModeling.CipStringTypes;

    public static class CipBusMappingConverter
    {
        /// <summary>
        /// The buffer holds a description of the structure followed by its value.
        /// DecodeAttributeInfo reports how many bytes the description used, and only the rest goes
        /// to DecodeAttributeValue. For example, a 20-byte buffer whose description takes 6 bytes
        /// leaves 14 bytes for the value.
        /// </summary>
        public static CipStructureAttribute ConvertToCipStructureAttribute(byte[] binaryData)
        {
            var attribute = new CipStructureAttribute();
            int consumedByteCount;
            attribute.DecodeAttributeInfo(binaryData, out consumedByteCount);
            var attributeData = binaryData.ToList().GetRange(consumedByteCount, binaryData.Length - consumedByteCount).ToArray();
            attribute.DecodeAttributeValue(attributeData);
            return attribute;
        }

        /// <summary>
        /// Only the value is encoded, not the description that ConvertToCipStructureAttribute reads
        /// first, so the two calls do not round-trip the same buffer.
        /// </summary>
        public static byte[] ConvertFromCipStructureAttribute(CipStructureAttribute structureAttribute)
        {
            return structureAttribute.EncodeAttributeValue();
        }

        public static byte[] ConvertFromString16(string value)
        {
            return BitOperations.FromString16(value);
        }

        public static string ConvertToString16(byte[] binaryData)
        {
            return BitOperations.ToString16(binaryData);
        }

        /// <summary>
        /// Follows the same two-stage decode as the structure reader: the array description first,
        /// then the value from the remaining bytes.
        /// </summary>
        public static CipArrayAttribute ConvertToCipArrayAttribute(byte[] binaryData)
        {
            var attribute = new CipArrayAttribute();
            int consumedByteCount;
            attribute.DecodeAttributeInfo(binaryData, out consumedByteCount);
            var attributeData = binaryData.ToList().GetRange(consumedByteCount, binaryData.Length - consumedByteCount).ToArray();
            attribute.DecodeAttributeValue(attributeData);
            return attribute;
        }

        /// <summary>
        /// Like the structure writer, this emits only the value bytes, without the leading
        /// description.
        /// </summary>
        public static byte[] ConvertFromCipArrayAttribute(CipArrayAttribute arrayAttribute)
        {
            return arrayAttribute.EncodeAttributeValue();
        }

        public static byte[] ConvertEnglishAsciiToCipStringIEntry(string englishAscii)
        {
            return CipStringIEntry.FromEnglishAscii(englishAscii).EncodeString();
        }

        /// <summary>
        /// Reorders the bytes out of CIP byte order, then reads the whole buffer as ASCII. With
        /// Encoding.ASCII, bytes above 127 come out as '?'.
        /// </summary>
        public static string ConvertCipStringToEnglishAscii(byte[] binaryData)
        {
            return Encoding.ASCII.GetString(BitOperations.FromCipByteOrder(binaryData));
        }

        /// <summary>
        /// Runs the same steps as ConvertCipStringToEnglishAscii; the short-string form gets no
        /// separate handling when read.
        /// </summary>
        public static string ConvertCipShortStringToEnglishAscii(byte[] binaryData)
        {
            return Encoding.ASCII.GetString(BitOperations.FromCipByteOrder(binaryData));
        }

        /// <summary>
        /// The CipShortString model does the encoding, so any length prefix or limits come from
        /// that type.
        /// </summary>
        public static byte[] ConvertEnglishAsciiToCipShortString(string englishAscii)
        {
            var cipString = new CipShortString(englishAscii);
            return cipString.EncodeString();
        }

        public static byte[] ConvertChineseUnicodeToCipStringIEntry(string chineseUnicode)
        {
            return CipStringIEntry.FromChineseUnicode(chineseUnicode).EncodeString();
        }

        public static byte[] ConvertJapaneseUnicodeToCipStringIEntry(string japaneseUnicode)
        {
            return CipStringIEntry.FromJapaneseUnicode(japaneseUnicode).EncodeString();
        }

        /// <summary>
        /// Encoding.Unicode is UTF-16 little-endian, so each character takes two of the reordered
        /// bytes.
        /// </summary>
        public static string ConvertCipString2ToUnicode(byte[] binaryData)
        {
            return Encoding.Unicode.GetString(BitOperations.FromCipByteOrder(binaryData));
        }

        public static byte[] ConvertFromLongVersion(string value)
        {
            return BitOperations.FromLongVersionString(value);
        }

        public static string ConvertToLongVersion(byte[] binaryData)
        {
            // The version, MAC and IPv4 readers all start at offset 0, so any header before the
            // value must be removed by the caller first.
            return BitOperations.ToLongVersionString(binaryData, 0);
        }

        public static byte[] ConvertFromShortVersion(string value)
        {
            return BitOperations.FromShortVersionString(value);
        }

        public static string ConvertToShortVersion(byte[] binaryData)
        {
            return BitOperations.ToShortVersionString(binaryData, 0);
        }

        public static byte[] ConvertFromMacAddress(string value)
        {
            return BitOperations.FromMacAddress(value);
        }

        public static string ConvertToMacAddress(byte[] binaryData)
        {
            return BitOperations.ToMacAddress(binaryData, 0);
        }

        public static string ConvertToCxmMacAddress(byte[] binaryData)
        {
            return BitOperations.ToCxmMacAddress(binaryData, 0);
        }

        public static byte[] ConvertFromIpV4Address(string value)
        {
            return BitOperations.FromIpV4Address(value);
        }

        public static string ConvertToIpV4Address(byte[] binaryData)
        {
            return BitOperations.ToIpV4Address(binaryData, 0);
        }

        public static byte[] ConvertFromBool(bool value)
        {
            return BitOperations.FromBool(value);
        }

        public static bool ConvertToBool(byte[] binaryData)
        {
            return BitOperations.ToBool(binaryData, 0);
        }

        public static byte[] ConvertFromByte(byte value)
        {
            return BitOperations.FromByte(value);
        }

        public static byte ConvertToByte(byte[] binaryData)
        {
            return BitOperations.ToByte(binaryData, 0);
        }

        public static byte[] ConvertFromSByte(sbyte value)
        {
            return BitOperations.FromSByte(value);
        }

        public static sbyte ConvertToSByte(byte[] binaryData)
        {
            return BitOperations.ToSByte(binaryData, 0);
        }

        public static byte[] ConvertFromInt16(short value)
        {
            return BitOperations.FromInt16(value);
        }

        public static short ConvertToInt16(byte[] binaryData)
        {
            return BitOperations.ToInt16(binaryData, 0);
        }

        public static byte[] ConvertFromUInt16(ushort value)
        {
            return BitOperations.FromUInt16(value);
        }

        public static ushort ConvertToUInt16(byte[] binaryData)
        {
            return BitOperations.ToUInt16(binaryData, 0);
        }

        public static byte[] ConvertFromInt32(int value)
        {
            return BitOperations.FromInt32(value);
        }

        public static int ConvertToInt32(byte[] binaryData)
        {
            return BitOperations.ToInt32(binaryData, 0);
        }

        public static byte[] ConvertFromUInt32(uint value)
        {
            return BitOperations.FromUInt32(value);
        }

        public static uint ConvertToUInt32(byte[] binaryData)
        {
            return BitOperations.ToUInt32(binaryData, 0);
        }

        public static byte[] ConvertFromInt64(long value)
        {
            return BitOperations.FromInt64(value);
        }

        public static long ConvertToInt64(byte[] binaryData)
        {
            return BitOperations.ToInt64(binaryData, 0);
        }

        public static byte[] ConvertFromUInt64(ulong value)
        {
            return BitOperations.FromUInt64(value);
        }

        public static ulong ConvertToUInt64(byte[] binaryData)
        {
            return BitOperations.ToUInt64(binaryData, 0);
        }

        public static byte[] ConvertFromChar(char value)
        {
            return BitOperations.FromChar(value);
        }

        public static char ConvertToChar(byte[] binaryData)
        {
            return BitOperations.ToChar(binaryData, 0);
        }

        public static byte[] ConvertFromSingle(float value)
        {
            return BitOperations.FromSingle(value);
        }

        public static float ConvertToSingle(byte[] binaryData)
        {
            return BitOperations.ToSingle(binaryData, 0);
        }

        public static byte[] ConvertFromDouble(double value)
        {
            return BitOperations.FromDouble(value);
        }

        public static double ConvertToDouble(byte[] binaryData)
        {
            return BitOperations.ToDouble(binaryData, 0);
        }

        public static byte[] ConvertFromBitArray(BitArray value)
        {
            return BitOperations.FromBitArray(value);
        }

        public static BitArray ConvertToBitArray(byte[] binaryData)
        {
            // Unlike the scalar readers, no offset is given; the whole buffer goes to
            // BitOperations.
            return BitOperations.ToBitArray(binaryData);
        }
        
        public static byte[] ConvertFromByteArray(byte[] value)
        {
            return BitOperations.FromByteArray(value);
        }
        
        public static byte[] ConvertToByteArray(byte[] binaryData)
        {
            return BitOperations.ToByteArray(binaryData);
        }
        
        public static byte[] ConvertFromDataTime(DateTime value)
        {
            return BitOperations.FromDataTime(value);
        }

        public static DateTime ConvertToDateTime(byte[] binaryData)
        {
            // Takes the whole buffer with no offset, like the time span reader below.
            return BitOperations.ToDateTime(binaryData);
        }
        
        public static byte[] ConvertFromTimeSpan(TimeSpan value)
        {
            return BitOperations.FromTimeSpan(value);
        }

        public static TimeSpan ConvertToTimeSpan(byte[] binaryData)
        {
            return BitOperations.ToTimeSpan(binaryData);
        }

        public static float ConvertToPercentUInt16(byte[] binaryData)
        {
            var value = BitOperations.ToUInt16(binaryData, 0);
            // Reads a UInt16 holding hundredths. For example, a raw 1234 gives 12.34f, and the
            // largest UInt16, 65535, gives 655.35f.
            float result = value / 100f;
            return result;
        }

        public static byte[] ConvertFromPercentUInt16(float value)
        {
            // The cast truncates toward zero, so 12.345 becomes 1234 and reads back as 12.34. A
            // product that float rounding leaves just under a whole number loses one unit. Inputs
            // below zero or above 655.35 do not fit a UInt16.
            var convertedValue = (ushort)(value * 100);
            return BitOperations.FromUInt16(convertedValue);
        }
        
        public static byte[] ConvertFromFwVersion(string value)
        {
            return BitOperations.FromFwVersionString(value);
        }
        
        public static string ConvertToFwVersion(byte[] binaryData)
        {
            // Reads from offset 0, like the other version readers.
            return BitOperations.ToFwVersionString(binaryData, 0);
        }
    }
}
