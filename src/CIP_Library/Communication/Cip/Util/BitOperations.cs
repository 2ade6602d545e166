using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Zallanex.CIPLibrary.Communication.Cip.Util
{
    public class BitOperations
    {
       #region InsertByteData and ExtractByteData

        /// <summary>
        /// Inserts the bits of the source to the desitination array starting at bit-position <paramref name="sourceStartBit"/> with the length <paramref name="bitLength"/>.
        /// </summary>
        /// <param name="source">The source array of bytes.</param>
        /// <param name="destination">The destination array of bytes.</param>
        /// <param name="sourceStartBit">The bit offset on the source array. Passing zero means left position.</param>
        /// <param name="destinationStartBit">The bit position to insert the source bits to the destination. Passing zero means left position.</param>
        /// <param name="bitLength">Length of the bit string which has to be inserted.</param>
        /// <exception cref="System.ArgumentNullException">Passed an <paramref name="source"/> or <paramref name="destination"/>that is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">The bit offsets <paramref name="sourceStartBit"/> or <paramref name="destinationStartBit"/> are negative.</exception>
        /// <exception cref="System.ArgumentException">The bit length is negative or one of the arrays isn't large enough for the indicated amount of bits.</exception>
        /// <exception cref="System.InvalidOperationException">The bits written to the destination array are inconsistent. This type of error should not happen.</exception>
        public static void InsertByteData(byte[] source, byte[] destination, int sourceStartBit, int destinationStartBit, int bitLength)
        {
            // All checks run before any write, so a rejected call leaves destination untouched.
            // Bit 0 is the most significant bit of byte 0.
            if (destination == null)
                throw new ArgumentNullException("destination");
            if (source == null)
                throw new ArgumentNullException("source");
            if (destinationStartBit < 0)
                throw new ArgumentOutOfRangeException("destination");
            if (sourceStartBit < 0)
                throw new ArgumentOutOfRangeException("sourceStartBit");
            if (bitLength < 0)
                throw new ArgumentException(@"bitLength < 0");
            // E.g. a 2-byte source holds bits 0..15, so sourceStartBit 12 allows at most 4 bits.
            if (sourceStartBit + bitLength > source.Length * 8)
                throw new ArgumentException(@"The Source-Array is to small for the amount of Bits to read. (sourceStartBit + bitLength > source.Length*8)");
            if (destinationStartBit + bitLength > destination.Length * 8)
                throw new ArgumentException(@"The Destination-Array is to small for the amount of Bits to write. (destinationStartBit + bitLength > destination.Length*8)");

            // The implementation takes destination first, the reverse of this method's parameter
            // order.
            InsertByteDataImpl(destination, destinationStartBit, source, sourceStartBit, bitLength);
        }



        /// <summary>
        /// Extracts a portion of data from the provided array of bytes.
        /// </summary>
        /// <param name="commandData">An array of bytes which is the source of the extration.</param>
        /// <param name="bitPosition">The position of the bit in the source array from where the extraction starts.</param>
        /// <param name="bitLength">Length of the portion to extract.</param>
        /// <returns>The extracted array of bytes. If the length of the extracted portion is a multiple of eight, the returned
        /// array contains all information at byte-accuracy. If not, the content of the higher-order bits at the left side is not defined.</returns>
        public static byte[] ExtractByteData(byte[] commandData, int bitPosition, int bitLength)
        {
            // Bits are numbered from the most significant bit of commandData[0]. Each result byte
            // is the source byte shifted left by bitOffset, completed with the top bitOffset bits
            // of the next byte.
            if (commandData == null)
                throw new ArgumentNullException("commandData");

            //byte-position of the start bit
            int byteStart = bitPosition / 8;
            //byte-position of the end bit
            int byteEnd = (bitPosition + bitLength - 1) / 8;
            //position of the start bit inside the byte
            int bitOffset = bitPosition % 8;

            //mask to extract the desired portion from the second byte
            byte mask = (byte)(0xff << (8 - bitOffset));

            // One result byte per source byte touched. E.g. bitPosition 3 and bitLength 10 touch
            // bytes 0 and 1, giving 2 bytes.
            byte[] result = new byte[byteEnd - byteStart + 1];
            // With bitOffset 0 the mask is 0, so each byte is copied as is.
            for (int i = byteStart; i <= byteEnd; i++)
            {
                //get the high-order "bitOffset" bits from the source:
                //example: source=0b11111111 offset=3, result=0b111xxxxx
                byte sourceByte1 = (byte)(commandData[i] << bitOffset);

                //is this byte not the last byte?
                if (i < byteEnd)
                {
                    //get the low-order "bitOffset" bits from the following byte of the source
                    //example: source=0b11111111 mask=0b11110000, result=0b1111
                    byte dataPart = (byte)((commandData[i + 1] & mask) >> (8 - bitOffset));

                    //complete the previously read high-order byte with the low-order byte
                    sourceByte1 = (byte)(sourceByte1 | dataPart);
                }

                //save the complete byte
                result[i - byteStart] = sourceByte1;
            }

            //mask for the last byte
            byte mask2 = (byte)(0xff << (bitOffset));

            //remove the unwanted bits of the last byte with the last bit being in the "bitLength"-position
            result[result.Length - 1] &= mask2;

            //shift the result right by the unwanted bits at the beginning of the first byte
            if (bitLength % 8 != 0)
            {
                // Right-aligns the extracted bits. E.g. bitPosition 3, bitLength 10: bits 3..15
                // sit left-aligned in 16 bits, and a shift by 6 leaves bits 3..12 in the low 10
                // bits with zeros above. A length that is a multiple of 8 is not shifted.
                RightShift(ref result, 8 - (bitLength % 8));
            }

            return result;
        }

        #endregion

        #region other techniques

        /// <summary>
        /// Swaps the incoming byte sequence.
        /// </summary>
        /// <param name="byteArray">The byte array to swap.</param>
        /// <returns>The swapped byte array.</returns>
        /// <exception cref="System.ArgumentNullException">Passed a <paramref name="byteArray"/> which is null.</exception>
        public static byte[] Swap(byte[] byteArray)
        {
            if (byteArray == null)
                throw new ArgumentNullException("byteArray");

            int lengthByte = byteArray.Length;

            // Arrays of length 0 or 1 come back as the same instance. Longer ones come back as a
            // new reversed array, and the input is left unchanged.
            if (lengthByte <= 1)
                return byteArray;

            byte[] swappedBytes = new byte[byteArray.Length];
            for (int i = 0; i < lengthByte; i++)
            {
                swappedBytes[i] = byteArray[lengthByte - 1 - i];
            }

            return swappedBytes;
        }


        /// <summary>
        /// Turns on all bits in the specified byte array.
        /// </summary>
        /// <param name="byteArray">The byte array.</param>
        public static void TurnOnAllBits(byte[] byteArray)
        {
            // Null is ignored rather than rejected; the array is changed in place.
            if (byteArray == null)
                return;

            for (int i = 0; i < byteArray.Length; i++)
            {
                byteArray[i] = 0xff;
            }
        }

        /// <summary>
        /// Determines whether the specified byte array has a zero bit.
        /// </summary>
        /// <param name="byteArray">The byte array.</param>
        /// <returns>
        ///    <c>true</c> if the specified byte array has a zero bit; otherwise, <c>false</c>.
        /// </returns>
        public static bool HasZeroBit(IEnumerable<byte> byteArray)
        {
            // Null and an empty sequence both give false.
            if (byteArray == null)
                return false;

            //we compare the bytes as int, we have to ensure only a byte by a "&  0xFF"
            return byteArray.Any(item => (int)(item & 0xFF) != 0xFF);
        }

        #endregion

        #region encoding of data types
           
        /// <summary>
        /// Converts the incoming byte sequence from the CIP byte order to the system byte order.
        /// </summary>
        /// <param name="byteArray">The input value in CIP byte order.</param>
        /// <returns>An array of bytes in system byte order.</returns>
        public static byte[] FromCipByteOrder(byte[] byteArray)
        {
            //instantiate memory for new byte sequence
            byte[] cipByteArray = (byte[])byteArray.Clone();

            //reverse array if system architecture is big endian
            if (System.BitConverter.IsLittleEndian) return cipByteArray;
            // CIP encodes multi-byte values low byte first, so only a big-endian host reverses.
            // Both conversions always return a copy and never the input array. They are the same
            // operation, so either undoes the other.
            Array.Reverse(cipByteArray);
            return cipByteArray;
        }

        /// <summary>
        /// Converts the incoming byte sequence from the system byte order to the CIP byte order.
        /// </summary>
        /// <param name="byteArray">The byte array to convert.</param>
        /// <returns>CIP byte ordered array of bytes.</returns>
        public static byte[] ToCipByteOrder(byte[] byteArray)
        {
            //instantiate memory for new byte sequence
            byte[] systemByteArray = (byte[])byteArray.Clone();

            //reverse array if system architecture is big endian
            if (System.BitConverter.IsLittleEndian) return systemByteArray;
            // Same operation as FromCipByteOrder; the input array is not modified.
            Array.Reverse(systemByteArray);
            return systemByteArray;
        }

        /// <summary>
        /// Converts the revision in the STRING form.
        /// </summary>
        /// <param name="value">The revision in the STRING form to convert.</param>
        /// <returns>An array of bytes which represents the revisions.</returns>
        public static byte[] FromShortVersionString(String value)
        {
            // "1.2" gives {1, 2}. Parts after the second are ignored. Fewer than two parts throws
            // IndexOutOfRangeException, and a part outside 0..255 throws OverflowException.
            var arrayValue = value.Split('.');
            return new[] { byte.Parse(arrayValue[0]), byte.Parse(arrayValue[1]) };
        }

        /// <summary>
        /// Converts an array of bytes in the SHORTVERSION type into a string representation.
        /// </summary>
        /// <param name="binaryData">The binary data.</param>
        /// <param name="startPos">The start pos.</param>
        /// <returns>The SHORTVERSION as string.</returns>
        public static string ToShortVersionString(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // The byte at startPos + 1 is printed first, e.g. {5, 2} from position 0 gives "2.5".
            return string.Format("{0}.{1}", binaryData[startPos + 1], binaryData[startPos]);
        }

        /// <summary>
        /// Converts the LONGVERSION value into an array of bytes.
        /// </summary>
        /// <param name="value">The LONGVERSION value.</param>
        /// <returns>An array of bytes representing the LONGVERSION.</returns>
        public static byte[] FromLongVersionString(String value)
        {
            var arrayValue = value.Split('.');
            // The fourth byte is always 0, e.g. "1.2.3" gives {1, 2, 3, 0}. A fourth part is
            // ignored.
            return new[] { byte.Parse(arrayValue[0]), byte.Parse(arrayValue[1]), byte.Parse(arrayValue[2]), Convert.ToByte(0) };
        }

        /// <summary>
        /// Converts an array of bytes in the LONGVERSION type into a string representation.
        /// </summary>
        /// <param name="binaryData">The binary data.</param>
        /// <param name="startPos">The start pos.</param>
        /// <returns>The LONGVERSION as string.</returns>
        public static string ToLongVersionString(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // Reads startPos + 3 down to startPos + 1, so the byte at startPos is not printed.
            // E.g. {0, 3, 2, 1} gives "1.2.3".
            return string.Format("{0}.{1}.{2}", binaryData[startPos + 3], binaryData[startPos + 2], binaryData[startPos + 1]);
        }

        /// <summary>
        /// Converts the incoming string into a 16 byte long binary data.
        /// </summary>
        /// <param name="value">The string to be converted.</param>
        /// <returns>An array of bytes filled up with the data of the incoming string.</returns>
        /// <exception cref="System.ArgumentNullException">Passed a <paramref name="value"/> that is null.</exception>
        public static byte[] FromString16(string value)
        {
            // The result is always 16 bytes: longer text is cut after 16 bytes and shorter text is
            // padded with zero bytes. Characters outside ASCII become '?'.
            var fixbytes = new byte[16];
            byte[] convert = Encoding.ASCII.GetBytes(value);
            Array.Copy(convert, fixbytes, Math.Min(convert.Length, fixbytes.Length));
            return fixbytes;
        }

        /// <summary>
        /// Converts the incoming array of bytes into a string.
        /// </summary>
        /// <param name="binaryData">The array of bytes.</param>
        /// <returns>The string generated out of the incoming array of bytes.</returns>
        public static string ToString16(byte[] binaryData)
        {
            // Decodes the whole array, so zero padding remains in the string as NUL characters.
            return Encoding.ASCII.GetString(binaryData);
        }

        /// <summary>
        /// Converts the incoming ipv4 string to an array of bytes.
        /// </summary>
        /// <param name="value">The ipv4 value.</param>
        /// <returns>An array of bytes which represents the ipv4 value.</returns>
        public static byte[] FromIpV4Address(string value)
        {
            // Null maps to four zero bytes instead of throwing.
            if (value == null)
                value = "0.0.0.0";

            var ipAddressByteArray = value.Split('.');
            return new[]
                {
                    byte.Parse(ipAddressByteArray[0]), byte.Parse(ipAddressByteArray[1]), byte.Parse(ipAddressByteArray[2]),
                    byte.Parse(ipAddressByteArray[3])
                };
        }

        /// <summary>
        /// Converts the incoming array of bytes starting at the startPos to a string depending on the ip address format.
        /// </summary>
        /// <param name="binaryData">The binary data to be converted.</param>
        /// <param name="startPos">
        /// The position from where the conversion starts.
        /// </param>
        /// <returns>
        ///  A four byte length CIP IPAddress starting at the startPosition.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">Passed an <paramref name="binaryData"/> that is null.</exception>
        /// <exception cref="System.IndexOutOfRangeException">The sum of <paramref name="startPos"/> plus 3 must fit in size of the array <paramref name="binaryData"/></exception>
        public static string ToIpV4Address(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            return string.Format("{0}.{1}.{2}.{3}", binaryData[startPos + 3], binaryData[startPos + 2], binaryData[startPos + 1], binaryData[startPos]);
        }

        /// <summary>
        /// Converts the incoming mac address string to array of bytes.
        /// </summary>
        /// <param name="value">The string to be converted.</param>
        /// <returns>An array of bytes which was converted out of the string.</returns>
        public static byte[] FromMacAddress(string value)
        {
            // Expects six hex parts separated by '-', in either letter case. "01-02-03-04-05-06"
            // gives {1, 2, 3, 4, 5, 6} in text order.
            var macAddressByteArray = value.Split('-');
            return new[]
                {
                    Convert.ToByte(macAddressByteArray[0], 16), Convert.ToByte(macAddressByteArray[1], 16),
                    Convert.ToByte(macAddressByteArray[2], 16), Convert.ToByte(macAddressByteArray[3], 16),
                    Convert.ToByte(macAddressByteArray[4], 16), Convert.ToByte(macAddressByteArray[5], 16)
                };
        }

        /// <summary>
        /// Converts the incoming array of bytes starting at the startPos to a depending on the MAC-Format.
        /// </summary>
        /// <param name="binaryData">The binary data to be converted.</param>
        /// <param name="startPos">
        /// The position from where the conversion starts.
        /// </param>
        /// <returns> A six byte length CIP MacAdress starting at the startPosition.</returns>
        /// <exception cref="System.ArgumentNullException">Passed an <paramref name="binaryData"/> that is null.</exception>
        /// <exception cref="System.IndexOutOfRangeException">The sum of <paramref name="startPos"/> plus 5 must fit in size of the array <paramref name="binaryData"/>.</exception>
        public static string ToMacAddress(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // Printed from startPos + 5 down to startPos as two uppercase hex digits each, e.g.
            // {6, 5, 4, 3, 2, 1} gives "01-02-03-04-05-06".
            return string.Format("{0}-{1}-{2}-{3}-{4}-{5}", binaryData[startPos + 5].ToString("x2").ToUpper(),
                                                            binaryData[startPos + 4].ToString("x2").ToUpper(),
                                                            binaryData[startPos + 3].ToString("x2").ToUpper(),
                                                            binaryData[startPos + 2].ToString("x2").ToUpper(),
                                                            binaryData[startPos + 1].ToString("x2").ToUpper(),
                                                            binaryData[startPos].ToString("x2").ToUpper());
        }

        /// <summary>
        /// Converts the incoming array of bytes starting at the startPos to a depending on the CXM-MAC-Format.
        /// The two first bytes are overruled to 00-80.
        /// </summary>
        /// <param name="binaryData">The binary data to be converted.</param>
        /// <param name="startPos">
        /// The position from where the conversion starts.
        /// </param>
        /// <returns> A six byte length CIP MacAdress starting at the startPosition.</returns>
        /// <exception cref="System.ArgumentNullException">Passed an <paramref name="binaryData"/> that is null.</exception>
        /// <exception cref="System.IndexOutOfRangeException">The sum of <paramref name="startPos"/> plus 3 must fit in size of the array <paramref name="binaryData"/>.</exception>
        public static string ToCxmMacAddress(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // Only four bytes are read, and the first two fields are fixed text. E.g. {0x44, 0x33,
            // 0x22, 0x11} gives "00-80-11-22-33-44".
            return string.Format("{0}-{1}-{2}-{3}-{4}-{5}", "00", "80",
                                                            binaryData[startPos + 3].ToString("x2").ToUpper(),
                                                            binaryData[startPos + 2].ToString("x2").ToUpper(),
                                                            binaryData[startPos + 1].ToString("x2").ToUpper(),
                                                            binaryData[startPos].ToString("x2").ToUpper());
        }
        
        /// <summary>
        /// Converts the Bool value to an array of bytes and returns the value.
        /// </summary>
        /// <value>The value of the type Bool which should be converted.</value>
        /// <returns>An array of bytes which represents the value true or false.</returns>
        public static byte[] FromBool(bool value)
        {
            // Always a single byte: false is {0x00}, true is {0x01}.
            if (!value)
            {
                var empty = new byte[1];
                return empty;
            }
            return new byte[] { 0x01 };
        }
        
        /// <summary>
        /// Converts an array of bytes starting at the startPos to a Bool value.
        /// </summary>
        /// <param name="binaryData">The binary data which shall be converted.</param>
        /// <param name="startPos">The position from where the conversion starts.</param>
        /// <returns>The true or false value from the binary data.</returns>
        public static bool ToBool(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // Any non-zero byte counts as true, not only 0x01.
            return (binaryData[startPos] == 0) ?  false : true;
        }

        /// <summary>
        /// Converts the Byte value to an array of bytes and returns the value.
        /// </summary>
        /// <value>The value of the type Byte which should be converted.</value>
        /// <returns>An array of bytes which represents the Byte value.</returns>
        public static byte[] FromByte(byte value)
        {
            return new[] { value };
        }

        /// <summary>
        /// Converts an array of bytes starting at the startPos to a Byte value.
        /// </summary>
        /// <param name="binaryData">The binary data which shall be converted.</param>
        /// <param name="startPos">The position from where the conversion starts.</param>
        /// <returns>The Byte value from the binary data.</returns>
        /// <exception cref="System.ArgumentNullException">Passed an <paramref name="binaryData"/> that is null.</exception>
        public static byte ToByte(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            return binaryData[startPos];
        }

        /// <summary>
        /// Converts the SByte value to an array of bytes and returns the value.
        /// </summary>
        /// <value>The value of the type SByte which should be converted.</value>
        /// <returns>An array of bytes which represents the SByte value.</returns>
        public static byte[] FromSByte(sbyte value)
        {
            // Keeps the two's complement bit pattern, e.g. -1 becomes 0xFF.
            return new[] { (byte)value };
        }

        /// <summary>
        /// Converts an array of bytes starting at the startPos to a SByte value.
        /// </summary>
        /// <param name="binaryData">The binary data which shall be converted.</param>
        /// <param name="startPos">The position from where the conversion starts.</param>
        /// <returns>The SByte value from the binary data.</returns>
        /// <exception cref="System.ArgumentNullException">Passed an <paramref name="binaryData"/> that is null.</exception>
        public static sbyte ToSByte(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // 0xFF reads back as -1.
            return (sbyte)binaryData[startPos];
        }

        /// <summary>
        /// Converts the Integer16 value to an array of bytes and returns the value.
        /// </summary>
        /// <param name="value">The value of the type Integer16 which should be converted.</param>
        /// <returns>An array of bytes which represents the Integer16 value.</returns>
        public static byte[] FromInt16(short value)
        {
            // BitConverter yields host order, and ToCipByteOrder puts the low byte first, e.g.
            // 0x1234 becomes {0x34, 0x12}.
            return ToCipByteOrder(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Converts an array of bytes starting at the startPos to a Integer16 value.
        /// </summary>
        /// <param name="binaryData">The binary data which shall be converted.</param>
        /// <param name="startPos">The position from where the conversion starts.</param>
        /// <returns>The Integer16 value from the binary data.</returns>
        /// <exception cref="System.ArgumentNullException">Passed an <paramref name="binaryData"/> that is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">The sum of <paramref name="startPos"/> plus 1 must fit in size of the array <paramref name="binaryData"/>.</exception>
        public static short ToInt16(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // Copies exactly 2 bytes from startPos, so later bytes are ignored. E.g. {0x34, 0x12}
            // gives 0x1234 on any host.
            byte[] newArray = binaryData.ToList().GetRange(startPos, 2).ToArray();
            return BitConverter.ToInt16(FromCipByteOrder(newArray), 0);
        }

        /// <summary>
        /// Converts the UInteger16 value to an array of bytes and returns the value.
        /// </summary>
        /// <value>The value of the type UInteger16 which should be converted.</value>
        /// <returns>An array of bytes which represents the UInteger16 value.</returns>
        public static byte[] FromUInt16(ushort value)
        {
            return ToCipByteOrder(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Converts an array of bytes starting at the startPos to a UInteger16 value.
        /// </summary>
        /// <param name="binaryData">The binary data which shall be converted.</param>
        /// <param name="startPos">The position from where the conversion starts.</param>
        /// <returns>The UInteger16 value from the binary data.</returns>
        /// <exception cref="System.ArgumentNullException">Passed an <paramref name="binaryData"/> that is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">The sum of <paramref name="startPos"/> plus 1 must fit in size of the array <paramref name="binaryData"/>.</exception>
        public static ushort ToUInt16(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // E.g. {0xFE, 0xFF} gives 65534, where ToInt16 gives -2.
            byte[] newArray = binaryData.ToList().GetRange(startPos, 2).ToArray();
            return BitConverter.ToUInt16(FromCipByteOrder(newArray), 0);
        }

        /// <summary>
        /// Converts the Integer32 value to an array of bytes and returns the value.
        /// </summary>
        /// <value>The value of the type Integer32 which should be converted.</value>
        /// <returns>An array of bytes which represents the Integer32 value.</returns>
        public static byte[] FromInt32(int value)
        {
            return ToCipByteOrder(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Converts an array of bytes starting at the startPos to a Integer32 value.
        /// </summary>
        /// <param name="binaryData">The binary data which shall be converted.</param>
        /// <param name="startPos">The position from where the conversion starts.</param>
        /// <returns>The Integer32 value from the binary data.</returns>
        /// <exception cref="System.ArgumentNullException">Passed an <paramref name="binaryData"/> that is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">The sum of <paramref name="startPos"/> plus 3 must fit in size of the array <paramref name="binaryData"/>.</exception>
        public static int ToInt32(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // Copies 4 bytes, low byte first: {0x78, 0x56, 0x34, 0x12} gives 0x12345678.
            byte[] newArray = binaryData.ToList().GetRange(startPos, 4).ToArray();
            return BitConverter.ToInt32(FromCipByteOrder(newArray), 0);
        }

        /// <summary>
        /// Converts the UInteger32 value to an array of bytes and returns the value.
        /// </summary>
        /// <value>The value of the type UInteger32 which should be converted.</value>
        /// <returns>An array of bytes which represents the UInteger32 value.</returns>
        public static byte[] FromUInt32(uint value)
        {
            return ToCipByteOrder(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Converts an array of bytes starting at the startPos to a UInteger32 value.
        /// </summary>
        /// <param name="binaryData">The binary data which shall be converted.</param>
        /// <param name="startPos">The position from where the conversion starts.</param>
        /// <returns>The UInteger32 value from the binary data.</returns>
        /// <exception cref="System.ArgumentNullException">Passed an <paramref name="binaryData"/> that is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">The sum of <paramref name="startPos"/> plus 3 must fit in size of the array <paramref name="binaryData"/>.</exception>
        public static uint ToUInt32(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // Same layout as ToInt32, read without sign.
            byte[] newArray = binaryData.ToList().GetRange(startPos, 4).ToArray();
            return BitConverter.ToUInt32(FromCipByteOrder(newArray), 0);
        }

        /// <summary>
        /// Converts the Integer64 value to an array of bytes and returns the value.
        /// </summary>
        /// <value>The value of the type Integer64 which should be converted.</value>
        /// <returns>An array of bytes which represents the Integer64 value.</returns>
        public static byte[] FromInt64(long value)
        {
            return ToCipByteOrder(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Converts an array of bytes starting at the startPos to a Integer64 value.
        /// </summary>
        /// <param name="binaryData">The binary data which shall be converted.</param>
        /// <param name="startPos">The position from where the conversion starts.</param>
        /// <returns>The Integer64 value from the binary data.</returns>
        /// <exception cref="System.ArgumentNullException">Passed an <paramref name="binaryData"/> that is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">The sum of <paramref name="startPos"/> plus 7 must fit in size of the array <paramref name="binaryData"/>.</exception>
        public static long ToInt64(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // Copies 8 bytes, least significant first.
            byte[] arr = binaryData.ToList().GetRange(startPos, 8).ToArray();
            return BitConverter.ToInt64(FromCipByteOrder(arr), 0);
        }

        /// <summary>
        /// Converts the UInteger64 value to an array of bytes and returns the value.
        /// </summary>
        /// <value>The value of the type UInteger64 which should be converted.</value>
        /// <returns>An array of bytes which represents the UInteger64 value.</returns>
        public static byte[] FromUInt64(ulong value)
        {
            return ToCipByteOrder(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Converts an array of bytes starting at the startPos to a UInteger64 value.
        /// </summary>
        /// <param name="binaryData">The binary data which shall be converted.</param>
        /// <param name="startPos">The position from where the conversion starts.</param>
        /// <returns>The UInteger value from the binary data.</returns>
        /// <exception cref="System.ArgumentNullException">Passed an <paramref name="binaryData"/> that is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">The sum of <paramref name="startPos"/> plus 7 must fit in size of the array <paramref name="binaryData"/>.</exception>
        public static ulong ToUInt64(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // Same layout as ToInt64, read without sign.
            byte[] arr = binaryData.ToList().GetRange(startPos, 8).ToArray();
            return BitConverter.ToUInt64(FromCipByteOrder(arr), 0);
        }

        /// <summary>
        /// Converts the Char value to an array of bytes and returns the value.
        /// </summary>
        /// <value>The value of the type Char which should be converted.</value>
        /// <returns>An array of bytes which represents the Char value.</returns>
        public static byte[] FromChar(char value)
        {
            // 'A' becomes {0x41, 0x00}.
            return ToCipByteOrder(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Converts an array of bytes starting at the startPos to a Char value.
        /// </summary>
        /// <param name="binaryData">The binary data which shall be converted.</param>
        /// <param name="startPos">The position from where the conversion starts.</param>
        /// <returns>The Char value from the binary data.</returns>
        /// <exception cref="System.ArgumentNullException">Passed an <paramref name="binaryData"/> that is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">The sum of <paramref name="startPos"/> plus 1 must fit in size of the array <paramref name="binaryData"/>.</exception>
        public static char ToChar(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // Two bytes holding a UTF-16 code unit, low byte first: {0x41, 0x00} gives 'A'.
            byte[] arr = binaryData.ToList().GetRange(startPos, 2).ToArray();
            return BitConverter.ToChar(FromCipByteOrder(arr), 0);
        }

        /// <summary>
        /// Converts the float value to an array of bytes and returns the value.
        /// </summary>
        /// <value>The value of the type float which should be converted.</value>
        /// <returns>An array of bytes which represents the float value.</returns>
        public static byte[] FromSingle(float value)
        {
            // 1.0f becomes {0x00, 0x00, 0x80, 0x3F}.
            return ToCipByteOrder(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Converts an array of bytes starting at the startPos to a float value.
        /// </summary>
        /// <param name="binaryData">The binary data which shall be converted.</param>
        /// <param name="startPos">The position from where the conversion starts.</param>
        /// <returns>The float value from the binary data.</returns>
        /// <exception cref="System.ArgumentNullException">Passed an <paramref name="binaryData"/> that is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">The sum of <paramref name="startPos"/> plus 3 must fit in size of the array <paramref name="binaryData"/>.</exception>
        public static float ToSingle(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // IEEE 754 single, low byte first: {0x00, 0x00, 0x80, 0x3F} gives 1.0f.
            byte[] arr = binaryData.ToList().GetRange(startPos, 4).ToArray();
            return BitConverter.ToSingle(FromCipByteOrder(arr), 0);
        }

        /// <summary>
        /// Converts the double value to an array of bytes and returns the value.
        /// </summary>
        /// <value>The value of the type double which should be converted.</value>
        /// <returns>An array of bytes which represents the double value.</returns>
        public static byte[] FromDouble(double value)
        {
            return ToCipByteOrder(BitConverter.GetBytes(value));
        }

        /// <summary>
        /// Converts an array of bytes starting at the startPos to a double value.
        /// </summary>
        /// <param name="binaryData">The binary data which shall be converted.</param>
        /// <param name="startPos">The position from where the conversion starts.</param>
        /// <returns>The double value from the binary data.</returns>
        /// <exception cref="System.ArgumentNullException">Passed an <paramref name="binaryData"/> that is null.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">The sum of <paramref name="startPos"/> plus 7 must fit in size of the array <paramref name="binaryData"/>.</exception>
        public static double ToDouble(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // IEEE 754 double in 8 bytes, low byte first.
            byte[] arr = binaryData.ToList().GetRange(startPos, 8).ToArray();
            return BitConverter.ToDouble(FromCipByteOrder(arr), 0);
        }

        /// <summary>
        /// Converts a BitArray value into a byte array.
        /// </summary>
        /// <param name="value">The BitArray value.</param>
        /// <returns>A converted array of bytes.</returns>
        /// <exception cref="System.ArgumentNullException">Passed a <paramref name="value"/> that is null.</exception>
        public static byte[] FromBitArray(BitArray value)
        {
            // The size rounds up to whole bytes, e.g. 10 bits need 2 bytes. BitArray.CopyTo puts
            // bit 0 into the least significant bit of data[0], and unused high bits of the last
            // byte stay 0.
            if (value == null)
                throw new ArgumentNullException("value");

            //initialize byte array with correct length
            var data = new byte[(value.Length + 7) / 8];

            //copy byre data to byte array
            value.CopyTo(data, 0);

            //return value
            return data;
        }

        /// <summary>
        /// Converts a byte array to a BitArray value.
        /// </summary>
        /// <param name="binaryData">The byte array.</param>
        /// <returns>A BitArray value.</returns>
        public static BitArray ToBitArray(byte[] binaryData)
        {
            // Bit i comes from byte i / 8 at bit i % 8, counted from the least significant end, so
            // the length is always a multiple of 8.
            return new BitArray(binaryData);
        }

        /// <summary>
        /// Writes the specified byte array.
        /// </summary>
        /// <param name="value">The value which is passed by the Marshaller.</param>
        /// <returns>The converted byte array.</returns>
        /// <exception cref="System.ArgumentNullException">Passed a <paramref name="value"/> that is null.</exception>
        public static byte[] FromByteArray(byte[] value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // Returns the same instance, not a copy.
            return value;
        }

        /// <summary>
        /// Reads the converted value.
        /// </summary>
        /// <param name="binaryData">The buffer to read the value.</param>
        /// <returns>The cip value with byte array.</returns>
        /// <exception cref="System.ArgumentNullException">Passed a <paramref name="binaryData"/> that is null.</exception>
        public static byte[] ToByteArray(byte[] binaryData)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // Returns the same instance, not a copy.
            return binaryData;
        }

        /// <summary>
        /// Converts a DataTime instance into a byte array.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A byte array which represents the DataTime instance.</returns>
        public static byte[] FromDataTime(DateTime value)
        {
            // ToBinary keeps the Kind in the top two bits of the 64-bit value, so FromBinary
            // restores it. A Local value is stored as UTC and converted to the reading host's time
            // zone.
            long dataTimeInt64 = value.ToBinary();
            return FromInt64(dataTimeInt64);
        }

        /// <summary>
        /// Converts the specified binary data into a DateTime instance.
        /// </summary>
        /// <param name="binaryData">The binary data.</param>
        /// <returns>The newly create DateTime instance.</returns>
        /// <exception cref="System.ArgumentNullException">Passed a <paramref name="binaryData"/> that is null.</exception>
        public static DateTime ToDateTime(byte[] binaryData)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // Only the first 8 bytes are used; fewer than 8 throws from GetRange.
            long dataTimeInt64 = ToInt64(binaryData, 0);
            return DateTime.FromBinary(dataTimeInt64);
        }

        /// <summary>
        /// Converts a TimeSpan instance into a byte array.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>A byte array which represents the TimeSpan instance.</returns>
        public static byte[] FromTimeSpan(TimeSpan value)
        {
            // Ticks are 100 ns units, so one second is stored as 10,000,000.
            long timeSpanInt64 = value.Ticks;
            return FromInt64(timeSpanInt64);
        }

        /// <summary>
        /// Converts the specified binary data into a TimeSpan instance.
        /// </summary>
        /// <param name="binaryData">The binary data.</param>
        /// <returns>The newly create TimeSpan instance.</returns>
        /// <exception cref="System.ArgumentNullException">Passed a <paramref name="binaryData"/> that is null.</exception>
        public static TimeSpan ToTimeSpan(byte[] binaryData)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            // Only bytes 0..7 are read; later bytes are ignored.
            long timeSpanInt64 = ToInt64(binaryData, 0);
            return new TimeSpan(timeSpanInt64);
        }



        #endregion

        #region private methods
        /// <summary>
        /// Inserts the bits of the source to the destination array starting at bit-position <paramref name="sourceStartBit"/> with the length <paramref name="bitLength"/>.
        /// </summary>
        /// <param name="source">The source array of bytes.</param>
        /// <param name="destination">The destination array of bytes.</param>
        /// <param name="sourceStartBit">The bit offset on the source array. Passing zero means left position.</param>
        /// <param name="destinationStartBit">The bit position to insert the source bits to the destination. Passing zero means left position.</param>
        /// <param name="bitLength">Length of the bit string which has to be inserted.</param>
        /// <exception cref="System.InvalidOperationException">The bits written to the destination array are inconsistent. This type of error should not happen.</exception>
        private static void InsertByteDataImpl(byte[] destination, int destinationStartBit, byte[] source,
            int sourceStartBit, int bitLength)
        {
            // Streams bits through an int buffer via InsertBuffer, most significant bit first, so
            // every destination byte is written whole. Untouched bits before the insertion point
            // and after its end are read back and pushed through with the new bits, which leaves
            // them unchanged.
            int sourceByte = sourceStartBit / 8;
            int sourceStartBitOfFirstByte = sourceStartBit % 8;

            int destinationStartByte = destinationStartBit / 8;
            // Index of the byte holding the first bit after the inserted range; it is read only
            // when the range ends inside a byte.
            int destinationEndByte = (destinationStartBit + bitLength) / 8;

            int offset = 0;
            int buffer = 0;
            // handle aligning -- a rare case really
            int fillBitsFromSource, bufferCount;
            // Bits of the end byte up to the end of the range. E.g. destinationStartBit 3 and
            // bitLength 10 give 13 % 8 = 5, so the low 3 bits of byte 1 must be preserved.
            int offsetByte = (destinationStartBit + bitLength) % 8;

            // A range that does not start on a byte boundary first queues the leading fillOffset
            // bits of its first destination byte, so they are written back as they were. This read
            // happens before any write to that byte.
            int fillOffset = destinationStartBit - (destinationStartByte * 8);
            if (fillOffset != 0)
            {
                fillBitsFromSource = destination[destinationStartByte];
                bufferCount = fillOffset;

                buffer = InsertBuffer(destination, fillBitsFromSource, buffer, bufferCount, ref destinationStartByte,
                                      ref offset);
            }

            // handle byte offsetting -- a rare case really
            if (bitLength > (8 - sourceStartBitOfFirstByte))
            {
                // Reached only when the bits run past the first source byte. The rest of that byte
                // (8 - sourceStartBitOfFirstByte bits) is queued first, then whole bytes, leaving
                // 1 to 8 bits for the final step. E.g. sourceStartBit 5, bitLength 10: 3 bits from
                // source[0], then 7 from source[1].
                fillBitsFromSource = source[sourceByte++] << sourceStartBitOfFirstByte;
                bufferCount = 8 - sourceStartBitOfFirstByte;

                buffer = InsertBuffer(destination, fillBitsFromSource, buffer, bufferCount, ref destinationStartByte,
                                      ref offset);

                bitLength -= (8 - sourceStartBitOfFirstByte);
                // Every later source byte is read from its top bit.
                sourceStartBitOfFirstByte = 0;

                // Stops above 8 rather than at 0, so the final step always gets between 1 and 8
                // bits.
                for (; bitLength > 8; bitLength -= 8)
                {
                    fillBitsFromSource = source[sourceByte++];
                    bufferCount = 8;

                    buffer = InsertBuffer(destination, fillBitsFromSource, buffer, bufferCount, ref destinationStartByte,
                                          ref offset);
                }
            }
            // handle aligned bits
            if (bitLength > 0)
            {
                // The left shift puts the wanted bits at the top of the byte; InsertBuffer keeps
                // only the top bufferCount bits.
                fillBitsFromSource = source[sourceByte] << sourceStartBitOfFirstByte;
                bufferCount = bitLength;

                buffer = InsertBuffer(destination, fillBitsFromSource, buffer, bufferCount, ref destinationStartByte,
                                      ref offset);

                // Pads the last partial byte with its own trailing bits. offsetByte bits of it are
                // still queued, so destination[destinationEndByte] has not been written yet when
                // it is read here. When offsetByte is 0 the index may equal destination.Length and
                // is not read.
                if (offsetByte > 0)
                {
                    // Moves the low 8 - offsetByte bits to the top, e.g. offsetByte 5 keeps the
                    // low 3 bits.
                    fillBitsFromSource = destination[destinationEndByte] << offsetByte;
                    bufferCount = 8 - offsetByte;

                    InsertBuffer(destination, fillBitsFromSource, buffer, bufferCount, ref destinationStartByte,
                                 ref offset);
                }
            }

            // This is a consistency check caused by a bug in the algorithm but should never happen
            if (offset != 0)
                throw new InvalidOperationException();
        }

        /// <summary>
        /// Writes a <paramref name="sourceByte"/> into a <paramref name="buffer"/> of size <paramref name="count"/>.
        /// </summary>
        /// <param name="destination">The destination byte array.</param>
        /// <param name="sourceByte">The sourceByte.</param>
        /// <param name="buffer">The buffer.</param>
        /// <param name="count">Number of bits to fill in.</param>
        /// <param name="offset">The offset.</param>
        /// <param name="destinationStartByte">The destination start byte.</param>
        /// <returns>The new buffer.</returns>
        private static int InsertBuffer(byte[] destination, int sourceByte, int buffer, int count,
                                        ref int destinationStartByte, ref int offset)
        {
            //this is a kind of secure operation, maybe not necessary, because
            // the sourceByte-variable shouldn't consist of more than eight bits
            // because it has been generated by bit-wise operations before.
            sourceByte &= 0xFF;

            //fill in the new byte of data into the buffer
            buffer = buffer | sourceByte;

            //keep only the "count" high-order bits of the new byte
            buffer = buffer >> (8 - count);

            //make room for the next byte
            buffer = buffer << 8;

            //count the bits held in the buffer
            offset = offset + count;

            //if offset is greater equals then eight write one byte of destination to buffer, remove the first 8 bits of value and delete the least significant 8 bits and do shift
            if (offset >= 8)
            {
                // Queued bits sit above bit 7 with the oldest highest, so shifting by offset
                // brings the oldest eight down. The byte cast drops older, already written bits
                // still above them. E.g. 3 queued bits plus a count of 8 give offset 11: the byte
                // holds those 3 bits followed by the top 5 of the new byte, and 3 bits stay
                // queued.
                byte destinationByte = (byte)(buffer >> offset);
                buffer = buffer & (~0xFF);
                // offset is below 8 on entry and count is at most 8 at every call site, so one
                // write per call is enough and 0 to 7 bits stay queued.
                offset = offset - 8;
                destination[destinationStartByte++] = destinationByte;
            }
            return buffer;
        }

        /// <summary>
        /// Shift the buffer array elements to the right by the specified bits.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="bits">The bits.</param>
        /// <exception cref="System.ArgumentException">The bits should be within the range ~0~8</exception>
        private static void RightShift(ref byte[] buffer, int bits)
        {
            // bits 0 leaves the array unchanged; 8 moves every byte one place right and zeroes the
            // first.
            if (bits < 0 || bits > 8)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid bits value, it should be within 0~8."), "bits");
            }

            // Carries the low bits of each byte into the top of the next. Bits shifted out of the
            // last byte are dropped and the length stays the same. E.g. {0xAB, 0xCD} shifted by 4
            // gives {0x0A, 0xBC}.
            byte previous = 0;
            for (int i = 0; i < buffer.Length; i++)
            {
                byte current = buffer[i];
                buffer[i] = (byte)((current >> bits) | previous);
                previous = (byte)(current << (8 - bits));
            }
        }

        #endregion
        /// <summary>
        /// Converts the firmware version in the STRING form.
        /// </summary>
        /// <param name="value">The firmware version in the STRING form to convert.</param>
        /// <returns>An array of bytes which represents the firmware version.</returns>
        public static byte[] FromFwVersionString(String value)
        {
            var arrayValue = value.Split('.');
            return new[] { byte.Parse(arrayValue[0]), byte.Parse(arrayValue[1]), byte.Parse(arrayValue[2]), byte.Parse(arrayValue[3]) };
        }

        /// <summary>
        /// Converts an array of bytes holding a firmware version into a string representation.
        /// </summary>
        /// <param name="binaryData">The binary data.</param>
        /// <param name="startPos">The start pos.</param>
        /// <returns>The firmware version as string.</returns>
        public static string ToFwVersionString(byte[] binaryData, int startPos)
        {
            if (binaryData == null)
                throw new ArgumentNullException("binaryData");

            return string.Format("{0}.{1}.{2}.{3}", binaryData[startPos + 3], binaryData[startPos + 2], binaryData[startPos + 1], binaryData[startPos]);
        }
    }
}
