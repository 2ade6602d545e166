/*
 * Attribute holding a TIME value as a signed 32-bit integer with a fixed length. It converts the
 * value through BitOperations, and both constructors set DataType to TIME through Initialize.
 */
using System;
using Zallanex.CIPLibrary.Communication.Cip.Util;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipTimeAttribute : CipElementaryAttribute
    {
        public CipTimeAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            Initialize();
        }

        public CipTimeAttribute()
        {
            Initialize();
        }


        public int Value { get; set; }


        public override bool IsLengthFixed()
        {
            return true;
        }

        public override uint GetByteLength()
        {
            return CipDatatypeByteLength.TIME;
        }

        /// <summary>
        /// Produces the signed 32-bit encoding of Value; the byte order is whatever BitOperations
        /// uses.
        /// </summary>
        public override byte[] EncodeAttributeValue()
        {
            return BitOperations.FromInt32(Value);
        }

        /// <summary>
        /// Reads from offset 0 and reports the fixed TIME length as consumed, matching
        /// GetByteLength.
        /// </summary>
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            Value = BitOperations.ToInt32(binaryData, 0);
            consumedByteCount = CipDatatypeByteLength.TIME;
        }


        /// <summary>
        /// DataType is not copied because the parameterless constructor already sets it to TIME.
        /// </summary>
        public override object Clone()
        {
            return new CipTimeAttribute
            {
                Id = this.Id,
                Type = this.Type,
                AccessRule = this.AccessRule,
                Value = this.Value
            };
        }


        private void Initialize()
        {
            DataType = CipAttributeDataType.TIME;
        }
    }
}
