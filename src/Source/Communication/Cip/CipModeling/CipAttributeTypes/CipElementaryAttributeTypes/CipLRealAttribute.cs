/*
 * Stores a double-precision attribute value and turns it into bytes and back through
 * BitOperations. Its size is the fixed CipDatatypeByteLength.LREAL.
 */
using System;
using Zallanex.CIPLibrary.Communication.Cip.Util;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipLRealAttribute : CipElementaryAttribute
    {
        public CipLRealAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            // Initialize runs from both constructors, so DataType is LREAL whichever one is used.
            Initialize();
        }

        public CipLRealAttribute()
        {
            Initialize();
        }

        public double Value { get; set; }

        public override bool IsLengthFixed()
        {
            return true;
        }

        public override uint GetByteLength()
        {
            return CipDatatypeByteLength.LREAL;
        }

        public override byte[] EncodeAttributeValue()
        {
            return BitOperations.FromDouble(Value);
        }

        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // Decoding starts at index 0, so the array must begin at this attribute. The returned
            // fixed count tells the caller where the next attribute starts.
            Value = BitOperations.ToDouble(binaryData, 0);

            consumedByteCount = CipDatatypeByteLength.LREAL;
        }

        public override object Clone()
        {
            // DataType comes from the parameterless constructor, not from this instance.
            return new CipLRealAttribute { Id = Id,
                                           Type = Type,
                                           AccessRule = AccessRule,
                                           Value = Value };
        }

        private void Initialize()
        {
            DataType = CipAttributeDataType.LREAL;
        }
    }
}
