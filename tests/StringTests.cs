/*
 * Checks the encodings of CipString1, CipString2, CipShortString, CipStringN and CipStringI. Each
 * type writes its text behind a length prefix and reads it back through a static DecodeString,
 * whose out parameter reports how many bytes it used. Input that is too short or has an unknown
 * structure is refused with an exception.
 */
using System;
using System.Text;
using Xunit;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipStringTypes;

namespace Zallanex.CIPLibrary.Tests
{
    public class StringTests
    {
        [Fact]
        public void EachStringTypeEncodesItsTextAndDecodesItBack()
        {
            int consumed;
            var string1 = new CipString1("abc");
            var string2 = new CipString2("\u00e9t\u00e9");
            var shortString = new CipShortString("hi");
            // The content is the four bytes 41 00 42 00. The trailing 0xEE lies past the string
            // and is not kept, which is why re-encoding gives only 8 bytes.
            CipStringN stringN = CipStringN.DecodeString(new byte[] { 2, 0, 2, 0, 0x41, 0, 0x42, 0, 0xEE }, out consumed);

            Assert.Equal("abc", string1.Text);
            // CipString1 writes a two-byte little-endian character count and then one byte per
            // character: 3 0, then a b c.
            Assert.Equal(new byte[] { 3, 0, 0x61, 0x62, 0x63 }, string1.EncodeString());
            Assert.Equal("abc", CipString1.DecodeString(string1.EncodeString(), out consumed).Text);
            // CipString2 uses the same count but two little-endian bytes per character, so three
            // characters take 2 + 3 × 2 = 8 bytes, the value checked on consumed below.
            Assert.Equal(new byte[] { 3, 0, 0xE9, 0, 0x74, 0, 0xE9, 0 }, string2.EncodeString());
            Assert.Equal("\u00e9t\u00e9", CipString2.DecodeString(string2.EncodeString(), out consumed).Text);
            Assert.Equal(8, consumed);
            // CipShortString has a single-byte length, so "hi" takes 3 bytes.
            Assert.Equal(new byte[] { 2, 0x68, 0x69 }, shortString.EncodeString());
            Assert.Equal("hi", CipShortString.DecodeString(shortString.EncodeString(), out consumed).Text);
            Assert.Equal(3, consumed);
            Assert.Equal(new byte[] { 0x41, 0, 0x42, 0 }, stringN.StringContentBytes);
            Assert.Equal(8, stringN.EncodeString().Length);
            // Clone returns a copy that keeps the text.
            Assert.Equal("abc", ((CipString1)string1.Clone()).Text);
        }

        [Fact]
        public void StringIEntriesOfBothCharacterSizesRoundTrip()
        {
            // Number is set by hand to match the three entries added below.
            var stringI = new CipStringI { Number = 3 };
            // The factory chooses the character set: one-byte ISO 8859-1 text for English, and
            // two-byte UCS-2 for the Chinese and Japanese entries, as the decoded CharSet values
            // show.
            stringI.Strings.Add(CipStringIEntry.FromEnglishAscii("Speed"));
            stringI.Strings.Add(CipStringIEntry.FromChineseUnicode("\u901f\u5ea6"));
            stringI.Strings.Add(CipStringIEntry.FromJapaneseUnicode("\u901f\u3055"));

            byte[] encoded = stringI.EncodeString();
            int consumed;
            CipStringI decoded = CipStringI.DecodeString(encoded, out consumed);

            // The decoder sizes each entry from its own header, so it uses exactly the bytes
            // written even though one- and two-byte entries are mixed.
            Assert.Equal(encoded.Length, consumed);
            Assert.Equal(3, decoded.Strings.Count);
            Assert.Equal("Speed", decoded.Strings[0].InternationalString.Text);
            Assert.Equal(CipCharacterSet.ISO_8859_1_1987, decoded.Strings[0].CharSet);
            // The three language bytes are stored as ASCII characters.
            Assert.Equal("zho", Encoding.ASCII.GetString(new[] { decoded.Strings[1].LanguageChar1, decoded.Strings[1].LanguageChar2, decoded.Strings[1].LanguageChar3 }));
            Assert.Equal(CipCharacterSet.ISO_10646_UCS_2, decoded.Strings[1].CharSet);
            Assert.Equal("\u901f\u5ea6", decoded.Strings[1].InternationalString.Text);
            Assert.Equal((byte)'j', decoded.Strings[2].LanguageChar1);
            Assert.Equal("\u901f\u3055", decoded.Strings[2].InternationalString.Text);
            // A clone of the decoded value encodes to the same bytes as the original.
            Assert.Equal(encoded, ((CipStringI)decoded.Clone()).EncodeString());
        }

        [Fact]
        public void StringIEntryWithAnUnknownStringStructureIsRefused()
        {
            int consumed;
            // The structure byte 0xC7 is not an accepted form. Assert.Throws matches the plain
            // Exception type exactly, not a subclass.
            Assert.Throws<Exception>(() => CipStringIEntry.DecodeString(new byte[] { 0x65, 0x6E, 0x67, 0xC7, 4, 0, 0, 0 }, out consumed));
        }

        [Fact]
        public void TooShortDataIsRefused()
        {
            int consumed;
            // One byte cannot hold the two-byte length field.
            Assert.Throws<ApplicationException>(() => CipString1.DecodeString(new byte[] { 1 }, out consumed));
            // The length says 3 characters, but only 2 follow.
            Assert.Throws<ApplicationException>(() => CipString1.DecodeString(new byte[] { 3, 0, 0x61, 0x62 }, out consumed));
            // Two two-byte characters need 4 bytes after the count, but only 2 are present.
            Assert.Throws<ApplicationException>(() => CipString2.DecodeString(new byte[] { 2, 0, 0x61, 0 }, out consumed));
            // Even the one-byte length of a short string is missing.
            Assert.Throws<ApplicationException>(() => CipShortString.DecodeString(new byte[0], out consumed));
            // The length says 4, but only one character is present.
            Assert.Throws<ApplicationException>(() => CipShortString.DecodeString(new byte[] { 4, 0x61 }, out consumed));
        }
    }
}
