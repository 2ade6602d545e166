/*
 * Pins the byte layouts that the static CipBusMappingConverter produces and accepts, and the
 * bit-range helpers in BitOperations. Most numeric checks either compare against a literal
 * little-endian byte array or feed a From result straight into the matching To method, so a change
 * to either direction of a pair shows up here. The version, MAC and IPv4 converters are pinned as
 * they behave, including where a To method reads its bytes in the reverse of the order the From
 * method writes them.
 */
using System;
using System.Collections;
using Xunit;
using Zallanex.CIPLibrary.Communication.Cip.Util;

namespace Zallanex.CIPLibrary.Tests
{
    public class ConversionTests
    {
        [Fact]
        public void NumbersAndOtherValuesRoundTripInCipByteOrder()
        {
            var when = new DateTime(2026, 12, 10, 14, 30, 0, DateTimeKind.Utc);

            // -2 is 0xFFFE in two's complement, and the low byte comes first, so the array is FE
            // FF.
            Assert.Equal(new byte[] { 0xFE, 0xFF }, CipBusMappingConverter.ConvertFromInt16(-2));
            Assert.Equal(-2, CipBusMappingConverter.ConvertToInt16(new byte[] { 0xFE, 0xFF }));
            // Four-byte values follow the same rule: 0x12345678 is written starting with its
            // lowest byte, 0x78.
            Assert.Equal(new byte[] { 0x78, 0x56, 0x34, 0x12 }, CipBusMappingConverter.ConvertFromUInt32(0x12345678));
            Assert.Equal(0x12345678u, CipBusMappingConverter.ConvertToUInt32(new byte[] { 0x78, 0x56, 0x34, 0x12 }));
            Assert.Equal(-5L, CipBusMappingConverter.ConvertToInt64(CipBusMappingConverter.ConvertFromInt64(-5)));
            Assert.Equal(ulong.MaxValue, CipBusMappingConverter.ConvertToUInt64(CipBusMappingConverter.ConvertFromUInt64(ulong.MaxValue)));
            Assert.Equal(-7, CipBusMappingConverter.ConvertToInt32(CipBusMappingConverter.ConvertFromInt32(-7)));
            Assert.Equal((ushort)65535, CipBusMappingConverter.ConvertToUInt16(CipBusMappingConverter.ConvertFromUInt16(65535)));
            Assert.Equal((sbyte)-1, CipBusMappingConverter.ConvertToSByte(CipBusMappingConverter.ConvertFromSByte(-1)));
            Assert.Equal((byte)200, CipBusMappingConverter.ConvertToByte(CipBusMappingConverter.ConvertFromByte(200)));
            // 1.5f is the IEEE 754 single 0x3FC00000, written low byte first as 00 00 C0 3F.
            Assert.Equal(new byte[] { 0, 0, 0xC0, 0x3F }, CipBusMappingConverter.ConvertFromSingle(1.5f));
            Assert.Equal(1.5f, CipBusMappingConverter.ConvertToSingle(new byte[] { 0, 0, 0xC0, 0x3F }));
            Assert.Equal(-0.125, CipBusMappingConverter.ConvertToDouble(CipBusMappingConverter.ConvertFromDouble(-0.125)));
            Assert.Equal('Z', CipBusMappingConverter.ConvertToChar(CipBusMappingConverter.ConvertFromChar('Z')));
            Assert.Equal(new byte[] { 1 }, CipBusMappingConverter.ConvertFromBool(true));
            Assert.Equal(new byte[] { 0 }, CipBusMappingConverter.ConvertFromBool(false));
            // Any nonzero byte reads as true, not only 1, while writing produces exactly 1 or 0,
            // as the two lines above show.
            Assert.True(CipBusMappingConverter.ConvertToBool(new byte[] { 0x02 }));
            // The percent form stores hundredths in a little-endian UInt16: 12.5 becomes 1250,
            // which is 0x04E2, so the bytes are E2 04.
            Assert.Equal(new byte[] { 0xE2, 0x04 }, CipBusMappingConverter.ConvertFromPercentUInt16(12.5f));
            Assert.Equal(12.5f, CipBusMappingConverter.ConvertToPercentUInt16(new byte[] { 0xE2, 0x04 }));
            // Only the round trip to an equal DateTime is checked here; the byte layout itself is
            // not pinned.
            Assert.Equal(when, CipBusMappingConverter.ConvertToDateTime(CipBusMappingConverter.ConvertFromDataTime(when)));
            Assert.Equal(TimeSpan.FromMilliseconds(1500), CipBusMappingConverter.ConvertToTimeSpan(CipBusMappingConverter.ConvertFromTimeSpan(TimeSpan.FromMilliseconds(1500))));
            Assert.Equal(new byte[] { 3, 4 }, CipBusMappingConverter.ConvertToByteArray(CipBusMappingConverter.ConvertFromByteArray(new byte[] { 3, 4 })));
        }

        [Fact]
        public void BitArraysMapBitZeroToTheLowestBit()
        {
            // Nine bits need two bytes. Bits 0 and 2 set the lowest and third-lowest bits of the
            // first byte (0x05), and bit 8 spills into the lowest bit of the second byte (0x01).
            byte[] data = CipBusMappingConverter.ConvertFromBitArray(new BitArray(new[] { true, false, true, false, false, false, false, false, true }));
            BitArray bits = CipBusMappingConverter.ConvertToBitArray(new byte[] { 0x05 });

            Assert.Equal(new byte[] { 0x05, 0x01 }, data);
            // Reading one byte yields exactly eight bits, and bit 0 comes from the lowest bit of
            // 0x05.
            Assert.Equal(8, bits.Length);
            Assert.True(bits[0] && !bits[1] && bits[2]);
        }

        [Fact]
        public void StringsConvertFromAndToTheirCipForms()
        {
            // The String16 form is a fixed 16-byte buffer. Shorter text is padded with NUL
            // characters, which the decoder keeps and the assertion trims off.
            byte[] fixedString = CipBusMappingConverter.ConvertFromString16("Drive");

            Assert.Equal(16, fixedString.Length);
            Assert.Equal("Drive", CipBusMappingConverter.ConvertToString16(fixedString).TrimEnd('\0'));
            // Text longer than 16 characters is cut to its first 16 when encoded, so the 17th
            // letter is lost.
            Assert.Equal("ABCDEFGHIJKLMNOP", CipBusMappingConverter.ConvertToString16(CipBusMappingConverter.ConvertFromString16("ABCDEFGHIJKLMNOPQ")));
            // The short-string form puts a one-byte length before the ASCII bytes, while the
            // decoder on the next line takes the bare characters without that length byte.
            Assert.Equal(new byte[] { 2, 0x68, 0x69 }, CipBusMappingConverter.ConvertEnglishAsciiToCipShortString("hi"));
            Assert.Equal("hi", CipBusMappingConverter.ConvertCipShortStringToEnglishAscii(new byte[] { 0x68, 0x69 }));
            Assert.Equal("hi", CipBusMappingConverter.ConvertCipStringToEnglishAscii(new byte[] { 0x68, 0x69 }));
            // The two-byte form is read little-endian, so the bytes 1F 90 give the character
            // U+901F.
            Assert.Equal("\u901f", CipBusMappingConverter.ConvertCipString2ToUnicode(new byte[] { 0x1F, 0x90 }));
            // Each string-I entry is three language bytes, then one structure byte (D0 here for
            // one-byte text, D5 for the two-byte entries below), then a little-endian
            // character-set number (4 here, 0x03E8 for both Unicode entries), then a little-endian
            // character count, then the characters.
            Assert.Equal(new byte[] { 0x65, 0x6E, 0x67, 0xD0, 4, 0, 2, 0, 0x68, 0x69 }, CipBusMappingConverter.ConvertEnglishAsciiToCipStringIEntry("hi"));
            Assert.Equal(new byte[] { 0x7A, 0x68, 0x6F, 0xD5, 0xE8, 0x03, 1, 0, 0x1F, 0x90 }, CipBusMappingConverter.ConvertChineseUnicodeToCipStringIEntry("\u901f"));
            Assert.Equal(new byte[] { 0x6A, 0x70, 0x6E, 0xD5, 0xE8, 0x03, 1, 0, 0x55, 0x30 }, CipBusMappingConverter.ConvertJapaneseUnicodeToCipStringIEntry("\u3055"));
        }

        [Fact]
        public void VersionsAndAddressesConvertAsCoded()
        {
            // Long versions are written in text order and padded to four bytes.
            // ConvertToLongVersion reads its input in reverse, so its test bytes 0 3 2 1 mirror
            // what ConvertFromLongVersion writes.
            Assert.Equal(new byte[] { 1, 2, 3, 0 }, CipBusMappingConverter.ConvertFromLongVersion("1.2.3"));
            Assert.Equal("1.2.3", CipBusMappingConverter.ConvertToLongVersion(new byte[] { 0, 3, 2, 1 }));
            // Short versions use two bytes in the same pattern: written as 2 5, read back from 5
            // 2.
            Assert.Equal(new byte[] { 2, 5 }, CipBusMappingConverter.ConvertFromShortVersion("2.5"));
            Assert.Equal("2.5", CipBusMappingConverter.ConvertToShortVersion(new byte[] { 5, 2 }));
            // The firmware version follows the same pattern with four parts and no padding.
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, CipBusMappingConverter.ConvertFromFwVersion("1.2.3.4"));
            Assert.Equal("1.2.3.4", CipBusMappingConverter.ConvertToFwVersion(new byte[] { 4, 3, 2, 1 }));
            // A MAC address is written in the order its hyphen-separated text gives it, and read
            // back from the six bytes reversed.
            Assert.Equal(new byte[] { 0x00, 0x80, 0xF4, 0x0A, 0x0B, 0x0C }, CipBusMappingConverter.ConvertFromMacAddress("00-80-F4-0A-0B-0C"));
            Assert.Equal("00-80-F4-0A-0B-0C", CipBusMappingConverter.ConvertToMacAddress(new byte[] { 0x0C, 0x0B, 0x0A, 0xF4, 0x80, 0x00 }));
            // ConvertToCxmMacAddress takes four bytes, reverses them and puts 00-80 in front,
            // which gives the same six-part text as the line above.
            Assert.Equal("00-80-F4-0A-0B-0C", CipBusMappingConverter.ConvertToCxmMacAddress(new byte[] { 0x0C, 0x0B, 0x0A, 0xF4 }));
            Assert.Equal(new byte[] { 10, 0, 0, 7 }, CipBusMappingConverter.ConvertFromIpV4Address("10.0.0.7"));
            // A null address is not rejected; it yields four zero bytes.
            Assert.Equal(new byte[] { 0, 0, 0, 0 }, CipBusMappingConverter.ConvertFromIpV4Address(null));
            // Reading an IPv4 address also reverses the bytes, so 7 0 0 10 gives 10.0.0.7.
            Assert.Equal("10.0.0.7", CipBusMappingConverter.ConvertToIpV4Address(new byte[] { 7, 0, 0, 10 }));
        }

        [Fact]
        public void BitRangesAreInsertedAndExtractedFromTheHighOrderBitOfTheFirstByte()
        {
            var destination = new byte[] { 0xFF, 0xFF };
            // Bits are counted from the high-order bit of byte 0. The third argument is the start
            // bit in the source, the fourth the start bit in the destination, and the last the bit
            // count. Here source bits 4 to 11 (F, then 5) replace destination bits 4 to 11, so the
            // first byte stays FF and the second becomes 5F.
            BitOperations.InsertByteData(new byte[] { 0x0F, 0x5A }, destination, 4, 4, 8);

            Assert.Equal(new byte[] { 0xFF, 0x5F }, destination);
            // 0xB6 is 1011 0110, and the three bits starting at bit 2 are 1 1 0. They are returned
            // right-aligned as 0x06.
            Assert.Equal(new byte[] { 0x06 }, BitOperations.ExtractByteData(new byte[] { 0xB6 }, 2, 3));
            // A range may cross a byte boundary: the eight bits starting at bit 4 of AB CD are B
            // then C, returned as 0xBC.
            Assert.Equal(0xBC, BitOperations.ExtractByteData(new byte[] { 0xAB, 0xCD }, 4, 8)[0]);
            // Eight bits starting at destination bit 4 do not fit in a one-byte destination, so
            // ArgumentException is thrown.
            Assert.Throws<ArgumentException>(() => BitOperations.InsertByteData(new byte[1], new byte[1], 0, 4, 8));
            // Here the destination has room, but eight bits starting at source bit 4 run past the
            // end of the one-byte source.
            Assert.Throws<ArgumentException>(() => BitOperations.InsertByteData(new byte[1], new byte[2], 4, 0, 8));
            // HasZeroBit is true when any bit in the array is clear; 0xFE has its lowest bit
            // clear.
            Assert.True(BitOperations.HasZeroBit(new byte[] { 0xFF, 0xFE }));
            Assert.False(BitOperations.HasZeroBit(new byte[] { 0xFF, 0xFF }));
        }
    }
}
