/*
 * Attribute holding a single BYTE value of fixed length. It converts the value to and from bytes
 * through BitOperations, and both constructors set DataType to BYTE through Initialize.
 */
using System;
using Zallanex.CIPLibrary.Communication.Cip.Util;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipByteAttribute : CipElementaryAttribute
    {
        public CipByteAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            Initialize();
        }

        public CipByteAttribute()
        {
            Initialize();
        }


        public byte Value { get; set; }


        public override bool IsLengthFixed()
        {
            return true;
        }

        public override uint GetByteLength()
        {
            return CipDatatypeByteLength.BYTE;
        }

        public override byte[] EncodeAttributeValue()
        {
            return BitOperations.FromByte(Value);
        }

        /// <summary>
        /// Reads only from offset 0. It reports the fixed BYTE length as consumed so a caller
        /// walking a buffer of several attributes can advance past this one.
        /// </summary>
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            Value = BitOperations.ToByte(binaryData, 0);
            consumedByteCount = CipDatatypeByteLength.BYTE;
        }

        /// <summary>
        /// Copies the id, type, access rule and value. DataType is not copied but comes back as
        /// BYTE from the parameterless constructor.
        /// </summary>
        public override object Clone()
        {
            return new CipByteAttribute
            {
                Id = this.Id,
                Type = this.Type,
                AccessRule = this.AccessRule,
                Value = this.Value
            };
        }


        /// <summary>
        /// Shared by both constructors, so DataType is BYTE whichever one is used.
        /// </summary>
        private void Initialize()
        {
            DataType = CipAttributeDataType.BYTE;
        }
    }
}
