/*
 * Holds a USINT attribute as a single unsigned byte, encoded and decoded through BitOperations
 * with a fixed length of 1 byte. Both constructors run Initialize, so DataType is USINT either
 * way, and Clone returns a new object with the same id, type, access rule and value.
 */
using System;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipUSIntAttribute : CipElementaryAttribute
    {
        public CipUSIntAttribute(UInt16 id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            Initialize();
        }
        public CipUSIntAttribute()
        {
            Initialize();
        }

        public byte Value { set; get; }

        public override bool IsLengthFixed()
        {
            return true;
        }
        public override UInt32 GetByteLength()
        {
            return sizeof(byte);
        }
        public override byte[] EncodeAttributeValue()
        {
            return Util.BitOperations.FromByte(Value);
        }
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // Reads only index 0 and always reports 1 byte consumed, leaving the rest of the
            // buffer for the caller.
            Value = Util.BitOperations.ToByte(binaryData, 0);
            consumedByteCount = sizeof(byte);
        }
        public override object Clone()
        {
            return new CipUSIntAttribute() {
                Id = Id,
                Type = Type,
                AccessRule = AccessRule,
                Value = Value
            };
        }

        private void Initialize()
        {
            DataType = CipAttributeDataType.USINT;
        }
    }
}
