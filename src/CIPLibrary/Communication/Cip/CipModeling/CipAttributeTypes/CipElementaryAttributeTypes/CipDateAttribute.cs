/*
 * Keeps a date attribute as an unsigned 16-bit number and turns it into bytes and back through
 * BitOperations. Its length is always the fixed CipDatatypeByteLength.DATE.
 */
using System;

using Zallanex.CIPLibrary.Communication.Cip.Util;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipDateAttribute : CipElementaryAttribute
    {
        public CipDateAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            // Initialize runs in both constructors, so DataType is DATE however the attribute is
            // created.
            Initialize();
        }

        public CipDateAttribute()
        {
            Initialize();
        }

        public ushort Value { get; set; }

        public override bool IsLengthFixed()
        {
            return true;
        }

        public override uint GetByteLength()
        {
            return CipDatatypeByteLength.DATE;
        }

        public override byte[] EncodeAttributeValue()
        {
            return BitOperations.FromUInt16(Value);
        }

        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // Decoding starts at index 0 of the given array, so the caller must slice or offset
            // the buffer to this attribute first. It then advances by the returned count.
            Value = BitOperations.ToUInt16(binaryData, 0);

            consumedByteCount = CipDatatypeByteLength.DATE;
        }

        public override object Clone()
        {
            // The copy's DataType comes from the parameterless constructor, not from this object.
            return new CipDateAttribute { Id = Id,
                                          Type = Type,
                                          AccessRule = AccessRule,
                                          Value = Value };
        }

        private void Initialize()
        {
            DataType = CipAttributeDataType.DATE;
        }
    }
}
