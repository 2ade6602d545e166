namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipStringTypes;
    using System;

    /// <summary>
    /// This class defines a Common Industrial Protocol Attribute with the type: CipString2.
    /// </summary>
    public class CipString2Attribute : CipElementaryAttribute
    {
        #region Public Constructor
        /// <summary>
        /// The constructor for CipString2Attribute.
        /// </summary>
        /// <param name="id">The Attribute ID of CipString2Attribute.</param>
        /// <param name="type">The type of CipString2Attribute. It can be InstanceAttribute or ClassAttribute.</param>
        /// <param name="accessRule">The access rule of CipString2Attribute.</param>
        public CipString2Attribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            // Both constructors run Initialize, which sets DataType to STRING2 and a non-null
            // empty value.
            this.Initialize();
        }

        /// <summary>
        /// The default constructor for CipString2Attribute.
        /// </summary>
        public CipString2Attribute()
        {
            this.Initialize();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets and/or sets the value of CipString2Attribute.
        /// </summary>
        public CipString2 Value{get; set;}

        #region ICipAttribute members
        /// <summary>
        /// Returns false. The type is determined by value.
        /// </summary>
        /// <returns> Returns false. The type is determined by value</returns>
        public override bool IsLengthFixed()
        {
            return false;
        }

        /// <summary>
        /// Throws exceptions. The type is determined by value, its length can not determined.
        /// </summary>
        /// <returns> Byte length of attribute </returns>
        public override uint GetByteLength()
        {
            // Always throws. Callers must check IsLengthFixed and take the size from the encoded
            // array or the consumed byte count.
            throw new Exception(
                string.Format("The attribute type ({0}) is not length fixed.", this.DataType));
        }

        /// <summary>
        /// Converts the attribute value into a byte array.
        /// </summary>
        /// <returns> Byte array of attribute value. </returns>
        public override byte[] EncodeAttributeValue()
        {
            // Value must be non-null. Initialize supplies an empty CipString2, but the setter
            // accepts null.
            return this.Value.EncodeString();
        }

        /// <summary>
        /// Decodes the byte array to attribute value.
        /// </summary>
        /// <param name="binaryData">The byte array read from service response.</param>
        /// <param name="consumedByteCount">The number of bytes used to decode the attribute value.</param>
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // The decoder reports how many bytes it read, because a STRING2 length is carried in
            // the data. Callers advance by that count.
            this.Value = CipString2.DecodeString(binaryData, out consumedByteCount);
        }

        /// <summary>
        /// Copies the attribute into a new one.
        /// </summary>
        /// <returns> A new CipString2 attribute copied from this attribute.</returns>
        public override object Clone()
        {
            // The default Value created by Initialize is replaced with a deep copy, so the clone
            // shares no string object with this attribute.
            var destiny = new CipString2Attribute
            {
                Id = this.Id,
                Type = this.Type,
                AccessRule = this.AccessRule,
                Value = (CipString2)this.Value.Clone()
            };

            return destiny;
        }
        #endregion

        #endregion
        #region Private Methods
        private void Initialize()
        {
            this.DataType = CipAttributeDataType.STRING2;
            this.Value = new CipString2();
        }
        #endregion
    }
}
