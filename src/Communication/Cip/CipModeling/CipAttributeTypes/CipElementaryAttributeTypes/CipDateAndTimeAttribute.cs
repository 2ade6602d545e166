namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    using System;
    using System.Collections.Generic;

    using Util;

    /// <summary>
    /// CIP DATE_AND_TIME attribute
    /// </summary>
    public class CipDateAndTimeAttribute : CipElementaryAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CipDateAndTimeAttribute" /> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="type">The type.</param>
        /// <param name="accessRule">The access rule.</param>
        public CipDateAndTimeAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CipDateAndTimeAttribute" /> class.
        /// </summary>
        public CipDateAndTimeAttribute()
        {
            Initialize();
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public uint[] Value { get; set; }

        /// <summary>
        /// Fixed lenghts also true for values of one CIP Type.
        /// </summary>
        /// <returns>
        /// <c>true</c> if [is length fixed]; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsLengthFixed()
        {
            return true;
        }

        /// <summary>
        /// Gets the byte length
        /// </summary>
        /// <returns>
        /// The number of CIP octets to represent this attribute type
        /// </returns>
        public override uint GetByteLength()
        {
            return CipDatatypeByteLength.DATE_AND_TIME;
        }

        /// <summary>
        /// Encodes the attribute value.
        /// </summary>
        /// <returns>
        /// The CIP conform attribute value as byte array.
        /// </returns>
        public override byte[] EncodeAttributeValue()
        {
            // Value[0] carries the millisecond part and Value[1] the day count. The millisecond
            // part is written first because DecodeAttributeValue reads it at offset 0 and the day
            // count at offset 4.
            var  milliseconds = Value[0];
            // The cast keeps only the low 16 bits of Value[1], so a day count of 65537 is sent as
            // 1.
            var  daysSince = (ushort)Value[1];

            List<byte> attributeValueAsBytes = new List<byte>();
            attributeValueAsBytes.AddRange(BitOperations.FromUInt32(milliseconds));
            attributeValueAsBytes.AddRange(BitOperations.FromUInt16(daysSince));
            return attributeValueAsBytes.ToArray();
        }

        /// <summary>
        /// Decodes the attribute value.
        /// </summary>
        /// <param name="binaryData">The binary data.</param>
        /// <param name="consumedByteCount">The consumed byte count.</param>
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // The day field starts at offset 4, right after the four-byte millisecond field, so
            // binaryData must begin at this attribute's first byte.
            var milliseconds = BitOperations.ToUInt32(binaryData, 0);
            var daysSinceJanuar1972 = BitOperations.ToUInt16(binaryData, 4);

            // This writes into the existing array instead of replacing it, so Value must still
            // hold at least two elements when decoding.
            Value[0] = milliseconds;
            Value[1] = daysSinceJanuar1972;
            consumedByteCount = CipDatatypeByteLength.DATE_AND_TIME;
        }

        /// <summary>
        /// Creates a new object of same type that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object of same type that is a copy of this instance.
        /// </returns>
        public override object Clone()
        {
            // The new instance already owns its own two-element array from Initialize. The loop
            // therefore copies elements rather than sharing the source array, which assumes the
            // source Value has no more than two elements.
            CipDateAndTimeAttribute attribute = new CipDateAndTimeAttribute();

            attribute.Id = Id;
            attribute.Type = Type;
            attribute.AccessRule = AccessRule;

            for (int index = 0; index < Value.Length; index++)
            {
                attribute.Value[index] = Value[index];
            }

            return attribute;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            DataType = CipAttributeDataType.DATE_AND_TIME;
            // Both constructors run this, so Value is a fresh two-slot array right after
            // construction: index 0 holds milliseconds, index 1 the day count.
            Value = new uint[2];
        }
    }
}
