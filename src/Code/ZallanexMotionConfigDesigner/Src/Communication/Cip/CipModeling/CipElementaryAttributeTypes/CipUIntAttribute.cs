/*
 * Holds a UINT attribute as an unsigned 16-bit value, encoded and decoded through BitOperations
 * with a fixed length of 2 bytes. Both constructors run Initialize, so DataType is UINT either
 * way, and Clone returns a new object with the same id, type, access rule and value.
 */
using System;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipUIntAttribute : CipElementaryAttribute
    {
        public CipUIntAttribute(UInt16 id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            Initialize();
        }

        public CipUIntAttribute()
        {
            Initialize();
        }

        public UInt16 Value { set; get; }

        public override bool IsLengthFixed()
        {
            return true;
        }
        public override UInt32 GetByteLength()
        {
            return sizeof(ushort);
        }
        public override byte[] EncodeAttributeValue()
        {
            return Util.BitOperations.FromUInt16(Value);
        }
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // Reads only the first 2 bytes and always reports 2 consumed. For example, a 6-byte
            // buffer leaves 4 bytes for the next member.
            Value = Util.BitOperations.ToUInt16(binaryData, 0);
            consumedByteCount = sizeof(ushort);
        }
        public override object Clone()
        {
            return new CipUIntAttribute() {
                Id = Id,
                Type = Type,
                AccessRule = AccessRule,
                Value = Value
            };
        }

        private void Initialize()
        {
            DataType = CipAttributeDataType.UINT;
        }
    }
}
