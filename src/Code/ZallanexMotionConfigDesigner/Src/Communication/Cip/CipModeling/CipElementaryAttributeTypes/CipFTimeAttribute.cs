/*
 * Holds an FTIME attribute as a signed 32-bit value. Its encoding, decoding and 4-byte fixed
 * length are the same as for DINT, and only the DataType set by Initialize tells the two apart.
 * Both constructors run Initialize, and Clone copies id, type, access rule and value into a new
 * object.
 */
using System;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipFTimeAttribute:CipElementaryAttribute
    {
        public CipFTimeAttribute(UInt16 id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
         {
             Initialize();
         }
        public CipFTimeAttribute()
        {
            Initialize();
        }

        public Int32 Value { set; get; }

        public override bool IsLengthFixed()
        {
            return true;
        }
        public override UInt32 GetByteLength()
        {
            return sizeof(Int32);
        }
        public override byte[] EncodeAttributeValue()
        {
            return Util.BitOperations.FromInt32(Value);
        }
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // Only the first 4 bytes are read, and 4 is always reported as consumed whatever the
            // array length.
            Value = Util.BitOperations.ToInt32(binaryData, 0);
            consumedByteCount = sizeof(Int32);
        }

        public override object Clone()
        {
            return new CipFTimeAttribute() {
                Id = Id,
                Type = Type,
                AccessRule = AccessRule,
                Value = Value
            };
        }

        private void Initialize()
        {
            DataType = CipAttributeDataType.FTIME;
        }
    }
}
