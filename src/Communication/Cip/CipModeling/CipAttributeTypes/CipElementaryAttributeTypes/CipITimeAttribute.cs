namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    using System;

    using Util;

    /// <summary>
    /// CIP I-TIME attribute.
    /// </summary>
    public class CipITimeAttribute : CipElementaryAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CipITimeAttribute"/> class.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="type">The type.</param>
        /// <param name="accessRule">The access rule.</param>
        public CipITimeAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            // Both constructors call Initialize, so DataType is ITIME whichever one is used.
            Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CipITimeAttribute"/> class.
        /// </summary>
        public CipITimeAttribute()
        {
            Initialize();
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public short Value { get; set; }

        /// <summary>
        /// Fixed lenghts also true for values of one CIP Type.
        /// </summary>
        /// <returns>
        /// <c>true</c> if [is length fixed]; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsLengthFixed()
        {
            // The encoded size never depends on Value, which is why GetByteLength can return a
            // constant.
            return true;
        }

        /// <summary>
        /// Gets the byte length
        /// </summary>
        /// <returns>The number of CIP octets to represent this attribute type</returns>
        public override uint GetByteLength()
        {
            return CipDatatypeByteLength.ITIME;
        }

        /// <summary>
        /// Encodes the attribute value.
        /// </summary>
        /// <returns>The CIP conform attribute value as byte array.</returns>
        public override byte[] EncodeAttributeValue()
        {
            // The signed 16-bit value is passed on as is, with no scaling or unit conversion in
            // this class.
            return BitOperations.FromInt16(Value);
        }

        /// <summary>
        /// Decodes the attribute value.
        /// </summary>
        /// <param name="binaryData">The binary data.</param>
        /// <param name="consumedByteCount">The consumed byte count.</param>
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // Only the leading ITIME bytes are read. Reporting that count lets a caller walking a
            // packed buffer, such as a SetAttributeList response, step to the next entry.
            Value = BitOperations.ToInt16(binaryData, 0);
            consumedByteCount = CipDatatypeByteLength.ITIME;
        }

        /// <summary>
        /// Creates a new object of same type that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object of same type that is a copy of this instance.
        /// </returns>
        public override object Clone()
        {
            // Value is a short, so the clone shares no state with the source. DataType is not
            // copied because the parameterless constructor already sets it.
            return new CipITimeAttribute() { Id = Id, Type = Type, AccessRule = AccessRule, Value = Value };
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            DataType = CipAttributeDataType.ITIME;
        }
    }
}
