/*
 * Holds one BOOL attribute value and converts it to and from bytes through BitOperations, always
 * reporting a fixed length of sizeof(bool), which is 1 byte. Both constructors call Initialize, so
 * the data type is BOOL however the object is built.
 */
using System;

using Zallanex.CIPLibrary.Communication.Cip.Util;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipBoolAttribute : CipElementaryAttribute
    {
        public CipBoolAttribute(UInt16 id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
         {
             Initialize();
         }

         public CipBoolAttribute()
         {
             Initialize();
         }

        public Boolean Value { set; get; }

        public override bool IsLengthFixed()
        {
            return true;
        }
        public override UInt32 GetByteLength()
        {
            return sizeof(bool);
        }
        public override byte[] EncodeAttributeValue()
        {
            return BitOperations.FromBool(Value);
        }
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // Reads from offset 0 and ignores any further bytes, so a caller such as a structure
            // can pass the whole remaining buffer and advance by the consumed count.
            Value = BitOperations.ToBool(binaryData, 0);
            consumedByteCount = sizeof(bool);
        }

        public override object Clone()
        {
            return new CipBoolAttribute() {
                Id = Id,
                Type = Type,
                AccessRule = AccessRule,
                Value = Value
            };
        }

        private void Initialize()
        {
            DataType = CipAttributeDataType.BOOL;
        }
    }
}
