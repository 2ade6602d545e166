/*
 * Holds a time-of-day attribute as an unsigned 32-bit number and converts it to and from bytes
 * with BitOperations. Its fixed size comes from CipDatatypeByteLength.TIME_OF_DAY.
 */
using System;

using Zallanex.CIPLibrary.Communication.Cip.Util;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipTimeOfDayAttribute : CipElementaryAttribute
    {
        public CipTimeOfDayAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            // Both constructors share Initialize, so DataType is always TIME_OF_DAY.
            Initialize();
        }

        public CipTimeOfDayAttribute()
        {
            Initialize();
        }

        public uint Value { get; set; }

        public override bool IsLengthFixed()
        {
            return true;
        }

        public override uint GetByteLength()
        {
            return CipDatatypeByteLength.TIME_OF_DAY;
        }

        public override byte[] EncodeAttributeValue()
        {
            return BitOperations.FromUInt32(Value);
        }

        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // Reads at index 0, so the array must begin at this attribute. The fixed count
            // returned lets a caller walking a buffer find the next attribute.
            Value = BitOperations.ToUInt32(binaryData, 0);

            consumedByteCount = CipDatatypeByteLength.TIME_OF_DAY;
        }

        public override object Clone()
        {
            // DataType is not copied; the parameterless constructor used here sets it.
            return new CipTimeOfDayAttribute { Id = Id,
                                               Type = Type,
                                               AccessRule = AccessRule,
                                               Value = Value };
        }

        private void Initialize()
        {
            DataType = CipAttributeDataType.TIME_OF_DAY;
        }
    }
}
