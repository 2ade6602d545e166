/*
 * Holds a signed 16-bit attribute value and converts it to and from bytes with BitOperations. Its
 * size is the fixed CipDatatypeByteLength.INT.
 */
using System;
using Zallanex.CIPLibrary.Communication.Cip.Util;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipIntAttribute : CipElementaryAttribute
    {
        public CipIntAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            // Both constructors call Initialize, so DataType is INT in either case.
            Initialize();
        }

        public CipIntAttribute()
        {
            Initialize();
        }

        public Int16 Value { get; set; }

        public override bool IsLengthFixed()
        {
            return true;
        }

        public override uint GetByteLength()
        {
            return CipDatatypeByteLength.INT;
        }

        public override byte[] EncodeAttributeValue()
        {
            return BitOperations.FromInt16(Value);
        }

        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // Reads from index 0, so callers must pass an array that begins at this attribute.
            // They then advance by the fixed count that is returned.
            Value = BitOperations.ToInt16(binaryData, 0);

            consumedByteCount = CipDatatypeByteLength.INT;
        }

        public override object Clone()
        {
            // The clone's DataType is set by the parameterless constructor rather than copied.
            return new CipIntAttribute { Id = Id,
                                         Type = Type,
                                         AccessRule = AccessRule,
                                         Value = Value };
        }

        private void Initialize()
        {
            DataType = CipAttributeDataType.INT;
        }
    }
}
