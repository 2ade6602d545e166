namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    using Zallanex.CIPLibrary.Communication.Cip.Util;

    /// <summary>
    /// This class defines a Common Industrial Protocol Attribute whose value is an unsigned long word (64bits).
    /// </summary>
    public class CipLWordAttribute : CipElementaryAttribute
    {
        #region Public Constructor

        /// <summary>
        /// The constructor for CipLWordAttribute
        /// </summary>
        /// <param name="id"> type: ushort; Attribute ID</param>
        /// <param name="type"> type: CipAttributeType; Attribute type</param>
        /// <param name="accessRule"> type: CipAttributeAccessRule; Attribute access rule</param>
        public CipLWordAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            // Both constructors call Initialize, because DataType is not passed to the base
            // constructor and must always be LWORD.
            this.Initialize();
        }

        /// <summary>
        /// The default constructor for CipLWordAttribute
        /// </summary>
        public CipLWordAttribute()
        {
            this.Initialize();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets and sets the attribute's LWord value. 
        /// </summary>
        public ulong Value{get; set;}

        #region ICipAttribute members
        /// <summary>
        /// Returns true. Since the attribute type is one of elementary datatypes and its length is pre-defined according to the attribute type.
        /// </summary>
        /// <returns>
        /// Returns true. Since the attribute type is one of elementary datatypes and its length is pre-defined according to the attribute type.
        /// </returns>
        public override bool IsLengthFixed()
        {
            return true;
        }

        /// <summary>
        /// Returns the byte length of this attribute. The attribute should know its attribute type: LWord.
        /// </summary>
        /// <returns>
        /// {uint} byte length of this attribute       
        /// </returns>
        public override uint GetByteLength()
        {
            // Always 8 bytes, the same as CipDatatypeByteLength.LWORD and the count reported by
            // DecodeAttributeValue.
            return sizeof(ulong);
        }

        /// <summary>
        /// Converts the attribute value into a byte array.
        /// </summary>
        /// <returns>
        /// {byte[]} byte array of attribute value.
        /// </returns>
        public override byte[] EncodeAttributeValue()
        {
            var buff = BitOperations.FromUInt64(this.Value);
            return buff;
        }


        /// <summary>
        /// Decodes the byte array to attribute values.
        /// </summary>
        /// <param name="binaryData">{byte[]} The byte array read from service response.</param>
        /// <param name="consumedByteCount">{out int} The number of bytes used to decode the attribute value.</param>
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {

            // Reads from index 0, so binaryData must already start at this attribute. Bytes after
            // the first eight are ignored.
            this.Value = BitOperations.ToUInt64(binaryData, 0);
            // The count is fixed whatever the array length, so callers can step to the next
            // attribute by 8.
            consumedByteCount = sizeof(ulong);
        }

        /// <summary>
        /// Copies the attribute into a new one.
        /// </summary>
        /// <returns>
        /// a new CipLWordAttribute 
        /// </returns>
        public override object Clone()
        {
            // Value is a ulong, so copying it gives a fully independent clone. The parameterless
            // constructor sets DataType.
            var destiny = new CipLWordAttribute
            {
                Id = this.Id,
                Type = this.Type,
                AccessRule = this.AccessRule,
                Value = this.Value
            };

            return destiny;
        }
        #endregion

        #endregion

        #region Private Methods

        private void Initialize()
        {
            this.DataType = CipAttributeDataType.LWORD;
        }
        #endregion
    }
}
