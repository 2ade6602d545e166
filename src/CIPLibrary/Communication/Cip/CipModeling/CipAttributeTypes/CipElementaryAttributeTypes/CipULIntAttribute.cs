/*
 * Stores an unsigned 64-bit attribute value and converts it to and from bytes with BitOperations.
 * Its size is the fixed CipDatatypeByteLength.ULINT.
 */
using System;

using Zallanex.CIPLibrary.Communication.Cip.Util;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipULIntAttribute : CipElementaryAttribute
    {
        public CipULIntAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            // Both constructors run Initialize, so DataType is ULINT whichever is used.
            Initialize();
        }

        public CipULIntAttribute()
        {
            Initialize();
        }

        public ulong Value { get; set; }

        public override bool IsLengthFixed()
        {
            return true;
        }

        public override uint GetByteLength()
        {
            return CipDatatypeByteLength.ULINT;
        }

        public override byte[] EncodeAttributeValue()
        {
            return BitOperations.FromUInt64(Value);
        }

        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // Reads from index 0, so the caller must hand over an array that begins at this
            // attribute. The returned count lets it advance past the attribute.
            Value = BitOperations.ToUInt64(binaryData, 0);

            consumedByteCount = CipDatatypeByteLength.ULINT;
        }

        public override object Clone()
        {
            // DataType is left to the parameterless constructor instead of being copied.
            return new CipULIntAttribute { Id = Id,
                                           Type = Type,
                                           AccessRule = AccessRule,
                                           Value = Value };
        }

        private void Initialize()
        {
            DataType = CipAttributeDataType.ULINT;
        }
    }
}
