namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipStringTypes;
    using System;

    /// <summary>
    /// Attribute whose value is a SHORT_STRING. Its encoded size depends on the text, so callers
    /// use the consumed byte count, not GetByteLength.
    /// </summary>
    public class CipShortStringAttribute : CipElementaryAttribute
    {
        #region Public Constructor
        public CipShortStringAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            this.Initialize();
        }

        public CipShortStringAttribute()
        {
            this.Initialize();
        }
        #endregion

        #region Public Methods
        public CipShortString Value{get; set;}

        #region ICipAttribute members
        /// <summary>
        /// Returns false. The length is determined by the value.
        /// </summary>
        /// <returns></returns>
        public override bool IsLengthFixed()
        {
            return false;
        }

        /// <summary>
        /// Throws an exception, since the length of this attribute type is not fixed.
        /// </summary>
        /// <returns></returns>
        public override uint GetByteLength()
        {
            // Always throws. Check IsLengthFixed first; the size is only known from encoding or
            // decoding the value.
            throw new Exception(
                string.Format("The attribute type ({0}) is not length fixed.", this.DataType));
        }

        /// <summary>
        /// Encode the value and attribute information to a byte array
        /// </summary>
        /// <returns></returns>
        public override byte[] EncodeAttributeValue()
        {
            // Value must be non-null. Initialize sets an empty string, but the public setter
            // accepts null.
            return this.Value.EncodeString();
        }

        /// <summary>
        /// decode
        /// </summary>
        /// <param name="binaryData"></param>
        /// <param name="consumedByteCount"></param>
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // The decoder reports the bytes it read, because the string length is carried in the
            // data itself.
            this.Value = CipShortString.DecodeString(binaryData, out consumedByteCount);
        }

        /// <summary>
        /// clone current object to a new one
        /// </summary>
        /// <returns></returns>
        public override object Clone()
        {
            // Value is copied through its own Clone, so editing the copy's string leaves this
            // attribute unchanged.
            var destiny = new CipShortStringAttribute
            {
                Id = this.Id,
                Type = this.Type,
                AccessRule = this.AccessRule,
                Value = (CipShortString)this.Value.Clone()
            };

            return destiny;
        }
        #endregion

        #endregion

        #region Private Methods
        private void Initialize()
        {
            this.DataType = CipAttributeDataType.SHORT_STRING;
            // Starts with an empty string, so Encode and Clone have an object to work on.
            this.Value = new CipShortString();
        }
        #endregion
    }
}
