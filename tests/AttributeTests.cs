/*
 * Checks the attribute model without a device: each elementary data type, built from its code,
 * decodes a sample value and encodes it again unchanged; nested structures and arrays encode their
 * type info and value; and CipBusMappingConverter can rebuild them from type info followed by
 * value. Clones are checked to be deep, so later decoding into the original leaves the clone
 * alone. Lengths are checked too: GetByteLength must give the byte count for fixed-length
 * attributes and must throw for any attribute of variable length.
 */
using System;
using System.Collections.Generic;
using Fdt;
using Xunit;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes;
using Zallanex.CIPLibrary.Communication.Cip.Util;

namespace Zallanex.CIPLibrary.Tests
{
    public class AttributeTests
    {
        /// <summary>
        /// Pairs each elementary data type code with one sample encoding of its value. A
        /// fixed-length type gets exactly its size in bytes. A variable-length type gets bytes that
        /// hold its own counts, so the whole array is one complete value and decoding must consume
        /// all of it.
        /// </summary>
        public static IEnumerable<object[]> EveryElementaryType()
        {
            var cases = new List<object[]>
            {
                new object[] { CipAttributeDataType.BOOL, new byte[] { 0x01 } },
                new object[] { CipAttributeDataType.SINT, new byte[] { 0xF0 } },
                new object[] { CipAttributeDataType.INT, new byte[] { 0x34, 0x82 } },
                new object[] { CipAttributeDataType.DINT, new byte[] { 1, 2, 3, 0x84 } },
                new object[] { CipAttributeDataType.LINT, new byte[] { 1, 2, 3, 4, 5, 6, 7, 0x88 } },
                new object[] { CipAttributeDataType.USINT, new byte[] { 0xF1 } },
                new object[] { CipAttributeDataType.UINT, new byte[] { 0x34, 0x12 } },
                new object[] { CipAttributeDataType.UDINT, new byte[] { 0x11, 0x22, 0x33, 0x44 } },
                new object[] { CipAttributeDataType.ULINT, new byte[] { 1, 2, 3, 4, 5, 6, 7, 0xF8 } },
                new object[] { CipAttributeDataType.REAL, BitConverter.GetBytes(1.5f) },
                new object[] { CipAttributeDataType.LREAL, BitConverter.GetBytes(-2.25) },
                new object[] { CipAttributeDataType.STIME, new byte[] { 0x10, 0, 0, 0x80 } },
                new object[] { CipAttributeDataType.DATE, new byte[] { 0x2C, 0x01 } },
                new object[] { CipAttributeDataType.TIME_OF_DAY, new byte[] { 0x40, 0x42, 0x0F, 0x00 } },
                new object[] { CipAttributeDataType.DATE_AND_TIME, new byte[] { 1, 2, 3, 4, 0x2C, 0x01 } },
                new object[] { CipAttributeDataType.STRING, new byte[] { 3, 0, (byte)'a', (byte)'b', (byte)'c' } },
                new object[] { CipAttributeDataType.BYTE, new byte[] { 0xA5 } },
                new object[] { CipAttributeDataType.WORD, new byte[] { 0xA5, 0x5A } },
                new object[] { CipAttributeDataType.DWORD, new byte[] { 0xA5, 0x5A, 0x0F, 0xF0 } },
                new object[] { CipAttributeDataType.LWORD, new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 } },
                new object[] { CipAttributeDataType.STRING2, new byte[] { 2, 0, (byte)'o', 0, (byte)'k', 0 } },
                new object[] { CipAttributeDataType.FTIME, new byte[] { 0xE8, 0x03, 0, 0 } },
                new object[] { CipAttributeDataType.LTIME, new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 } },
                new object[] { CipAttributeDataType.ITIME, new byte[] { 0xFF, 0x7F } },
                new object[] { CipAttributeDataType.STRINGN, new byte[] { 1, 0, 2, 0, (byte)'h', (byte)'i' } },
                new object[] { CipAttributeDataType.SHORT_STRING, new byte[] { 2, (byte)'h', (byte)'i' } },
                new object[] { CipAttributeDataType.TIME, new byte[] { 0x10, 0x27, 0, 0 } },
                new object[] { CipAttributeDataType.EPATH, new byte[] { 0x20, 0x01, 0x24, 0x01 } },
                new object[] { CipAttributeDataType.ENGUNIT, new byte[] { 0x01, 0x10 } },
                new object[] { CipAttributeDataType.STRINGI, new byte[] { 1, (byte)'e', (byte)'n', (byte)'g', 0xDA, 4, 0, 2, (byte)'h', (byte)'i' } }
            };
            return cases;
        }

        [Theory]
        [MemberData(nameof(EveryElementaryType))]
        public void EveryDataTypeIsCreatedByCodeAndRoundTripsItsValueAndTypeInfo(CipAttributeDataType dataType, byte[] value)
        {
            // CreateAttribute picks the concrete attribute class from the code alone, so this
            // checks that every case above maps to a class.
            CipElementaryAttribute attribute = CipElementaryAttribute.CreateAttribute(dataType);

            int consumed;
            // consumed must equal the sample's length; for the string types this shows the decoder
            // reads its length from the bytes and not from the array size.
            attribute.DecodeAttributeValue(value, out consumed);
            // The clone is taken after decoding, so it must carry the decoded value and not an
            // empty default.
            var clone = (CipAttribute)attribute.Clone();

            Assert.Equal(dataType, attribute.DataType);
            // The type info of an elementary attribute is a single byte, and it equals the enum's
            // numeric value.
            Assert.Equal(new[] { (byte)dataType }, attribute.EncodeAttributeInfo());
            Assert.Equal(value.Length, consumed);
            Assert.Equal(value, attribute.EncodeAttributeValue());
            Assert.Equal(dataType, clone.DataType);
            Assert.Equal(value, clone.EncodeAttributeValue());
            // IsLengthFixed chooses which of the two GetByteLength results to expect for this
            // type.
            if (attribute.IsLengthFixed())
            {
                Assert.Equal((uint)value.Length, attribute.GetByteLength());
            }
            else
            {
                // xUnit's Assert.Throws<T> matches the exact type, so GetByteLength must throw
                // System.Exception itself and not a subclass of it.
                Assert.Throws<Exception>(() => attribute.GetByteLength());
            }
        }

        [Fact]
        public void ACodeThatIsNoElementaryTypeIsRefused()
        {
            // A formal (structure) type code is not an elementary type, so CreateAttribute must
            // throw exactly Exception for it.
            Assert.Throws<Exception>(() => CipElementaryAttribute.CreateAttribute(CipAttributeDataType.FormalStructure));
        }

        [Fact]
        public void ElementaryValuesDecodeInCipByteOrder()
        {
            var attribute = new CipUDIntAttribute();
            // Five bytes are given, but a UDINT takes only the first four, read low byte first;
            // the fifth, 0x55, is left over.
            attribute.DecodeAttributeValue(new byte[] { 0x11, 0x22, 0x33, 0x44, 0x55 });

            // The bytes 11 22 33 44, read low byte first, give 0x44332211.
            Assert.Equal(0x44332211u, attribute.Value);
        }

        private static CipStructureAttribute CreateNestedStructure()
        {
            // Each array element is a structure {USINT 0x77, BOOL true}, so one element encodes as
            // 77 01.
            var element = new CipStructureAttribute(new CipAttribute[] { new CipUSIntAttribute { Value = 0x77 }, new CipBoolAttribute { Value = true } });
            // Outer structure with id 5: a UINT 0x1234 followed by an array of two of the elements
            // above.
            return new CipStructureAttribute(5, CipAttributeType.InstanceAttribute, CipAttributeAccessRule.GetSet,
                new CipAttribute[] { new CipUIntAttribute { Value = 0x1234 }, new CipArrayAttribute(2, element) });
        }

        [Fact]
        public void NestedStructureAndArrayRoundTripTheirTypeInfoAndValue()
        {
            CipStructureAttribute structure = CreateNestedStructure();

            byte[] info = structure.EncodeAttributeInfo();
            byte[] value = structure.EncodeAttributeValue();
            var infoAndValue = new List<byte>(info);
            infoAndValue.AddRange(value);
            // The converter takes type info immediately followed by the value, and it must tell
            // where the info ends and the value begins.
            CipStructureAttribute decoded = CipBusMappingConverter.ConvertToCipStructureAttribute(infoAndValue.ToArray());

            Assert.Equal(new byte[] { 0xA2, 0x0D, 0xC7, 0xA3, 0x0A, 0x80, 0x01, 0x00, 0x81, 0x01, 0x01, 0xA2, 0x02, 0xC6, 0xC1 }, info);
            // The value traces from CreateNestedStructure: UINT 0x1234 gives 34 12, and then each
            // of the two elements gives 77 01.
            Assert.Equal(new byte[] { 0x34, 0x12, 0x77, 0x01, 0x77, 0x01 }, value);
            // The length is 6 bytes: 2 for the UINT plus 2 elements of 1 + 1 byte each.
            Assert.Equal(6u, structure.GetByteLength());
            // Encoding the rebuilt structure must reproduce both byte arrays exactly.
            Assert.Equal(info, decoded.EncodeAttributeInfo());
            Assert.Equal(value, decoded.EncodeAttributeValue());
        }

        [Fact]
        public void StructureCloneIsDeep()
        {
            CipStructureAttribute structure = CreateNestedStructure();
            var clone = (CipStructureAttribute)structure.Clone();

            // Decoding six new bytes into the original overwrites all of its members, and the
            // clone must keep the old values.
            structure.DecodeAttributeValue(new byte[] { 1, 2, 3, 4, 5, 6 });

            Assert.Equal(new byte[] { 0x34, 0x12, 0x77, 0x01, 0x77, 0x01 }, clone.EncodeAttributeValue());
            Assert.Equal(structure.EncodeAttributeInfo(), clone.EncodeAttributeInfo());
            // The clone also keeps the id given to the outer structure in CreateNestedStructure.
            Assert.Equal((ushort)5, clone.Id);
        }

        [Fact]
        public void ArrayOfElementaryTypeRoundTripsAndClonesDeep()
        {
            // Array id 3 with 3 UINT elements; the single UINT passed in is the element template.
            var array = new CipArrayAttribute(3, CipAttributeType.InstanceAttribute, CipAttributeAccessRule.Get, 3, new CipUIntAttribute());
            array.DecodeAttributeValue(new byte[] { 1, 0, 2, 0, 3, 0 });
            // The clone is taken while the values are 1, 2, 3. Overwriting the original with 9s
            // afterwards shows the clone's elements are separate objects.
            var clone = (CipArrayAttribute)array.Clone();
            array.DecodeAttributeValue(new byte[] { 9, 0, 9, 0, 9, 0 });

            var infoAndValue = new List<byte>(clone.EncodeAttributeInfo());
            infoAndValue.AddRange(clone.EncodeAttributeValue());
            // The array is rebuilt from the clone's info and value, which still hold 1, 2, 3.
            CipArrayAttribute decoded = CipBusMappingConverter.ConvertToCipArrayAttribute(infoAndValue.ToArray());

            Assert.Equal(new byte[] { 0xA3, 0x07, 0x80, 0x01, 0x00, 0x81, 0x01, 0x02, 0xC7 }, clone.EncodeAttributeInfo());
            // The length is 3 elements times 2 bytes per UINT, which gives 6.
            Assert.Equal(6u, clone.GetByteLength());
            // The element count must come back from the type info alone.
            Assert.Equal(3, decoded.ElementCount);
            Assert.Equal(new byte[] { 1, 0, 2, 0, 3, 0 }, decoded.EncodeAttributeValue());
        }

        [Fact]
        public void StructureOrArrayWithAVariableLengthMemberHasNoFixedLength()
        {
            // A single variable-length member, here SHORT_STRING, is enough to make the whole
            // structure variable in length.
            var structure = new CipStructureAttribute(new CipAttribute[] { new CipUIntAttribute(), new CipShortStringAttribute() });
            var array = new CipArrayAttribute(2, new CipStringAttribute());

            Assert.False(structure.IsLengthFixed());
            Assert.Throws<Exception>(() => structure.GetByteLength());
            // The array is never asked IsLengthFixed; its STRING element alone must make
            // GetByteLength throw.
            Assert.Throws<Exception>(() => array.GetByteLength());
        }

        [Fact]
        public void TypeInfoOfTheOtherFormalTypeIsRefused()
        {
            byte[] arrayInfo = new CipArrayAttribute(2, new CipUIntAttribute()).EncodeAttributeInfo();
            byte[] structureInfo = new CipStructureAttribute(new CipAttribute[] { new CipUIntAttribute() }).EncodeAttributeInfo();

            // Array info handed to a structure decoder, or structure info handed to an array
            // decoder, must be refused with FdtInvalidValueException rather than misread.
            Assert.Throws<FdtInvalidValueException>(() => new CipArrayAttribute().DecodeAttributeInfo(structureInfo));
            Assert.Throws<FdtInvalidValueException>(() => CipBusMappingConverter.ConvertToCipStructureAttribute(arrayInfo));
        }
    }
}
