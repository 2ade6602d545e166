/*
 * Holds a LINT attribute as a signed 64-bit value, encoded and decoded through BitOperations with
 * a fixed length of 8 bytes. Both constructors run Initialize, so DataType is LINT either way, and
 * Clone returns a new object with the same id, type, access rule and value.
 */
using System;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipLIntAttribute:CipElementaryAttribute
    {
        public CipLIntAttribute(UInt16 id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
             Initialize();
         }
        public CipLIntAttribute()
        {
            Initialize();
        }

        public Int64 Value { set; get; }

        public override bool IsLengthFixed()
        {
            return true;
        }
        public override UInt32 GetByteLength()
        {
            return sizeof(Int64);
        }
        public override byte[] EncodeAttributeValue()
        {
            return Util.BitOperations.FromInt64(Value);
        }
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // Reads just the first 8 bytes and always reports 8 consumed, so trailing bytes are
            // left for the enclosing decoder.
            Value = Util.BitOperations.ToInt64(binaryData, 0);
            consumedByteCount = sizeof(Int64);
        }

        public override object Clone()
        {
            return new CipLIntAttribute() {
                Id = Id,
                Type = Type,
                AccessRule = AccessRule,
                Value = Value
            };
        }

        private void Initialize()
        {
            DataType = CipAttributeDataType.LINT;
        }
    }
}
