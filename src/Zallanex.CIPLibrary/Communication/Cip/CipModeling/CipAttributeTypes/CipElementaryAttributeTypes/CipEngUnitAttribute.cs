/*
 * Attribute whose ENGUNIT value is held as a 16-bit unsigned number with a fixed length. It
 * converts the value through BitOperations, and both constructors set DataType to ENGUNIT through
 * Initialize.
 */
using System;
using Zallanex.CIPLibrary.Communication.Cip.Util;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipEngUnitAttribute : CipElementaryAttribute
    {
        public CipEngUnitAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            Initialize();
        }

        public CipEngUnitAttribute()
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
            return CipDatatypeByteLength.ENGUNIT;
        }

        /// <summary>
        /// Produces the 16-bit unsigned encoding of Value; the byte order is whatever BitOperations
        /// uses.
        /// </summary>
        public override byte[] EncodeAttributeValue()
        {
            return BitOperations.FromUInt16(Value);
        }

        /// <summary>
        /// Reads from offset 0 and reports the fixed ENGUNIT length as consumed, which is the same
        /// figure GetByteLength returns.
        /// </summary>
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            Value = BitOperations.ToUInt16(binaryData, 0);
            consumedByteCount = CipDatatypeByteLength.ENGUNIT;
        }

        /// <summary>
        /// DataType is not copied because the parameterless constructor already sets it to ENGUNIT.
        /// </summary>
        public override object Clone()
        {
            return new CipEngUnitAttribute
            {
                Id = this.Id,
                Type = this.Type,
                AccessRule = this.AccessRule,
                Value = this.Value
            };
        }

        private void Initialize()
        {
            DataType = CipAttributeDataType.ENGUNIT;
        }
    }
}
