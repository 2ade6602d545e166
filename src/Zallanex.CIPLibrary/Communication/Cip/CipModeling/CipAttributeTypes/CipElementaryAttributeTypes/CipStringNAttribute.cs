/*
 * Attribute whose value is a CipStringN, so its encoded length varies with the content. Encoding
 * and decoding are delegated to CipStringN, and decoding takes the consumed byte count from the
 * string parser rather than from a fixed size. Initialize gives each instance an empty string so
 * it can be encoded or cloned before anything is decoded.
 */
using System;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipStringTypes;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipStringNAttribute : CipElementaryAttribute
    {
        public CipStringNAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            Initialize();
        }

        public CipStringNAttribute()
        {
            Initialize();
        }


        public CipStringN Value { get; set; }


        public override bool IsLengthFixed()
        {
            return false;
        }

        /// <summary>
        /// Always throws, because the length is only known once data is decoded. Callers must check
        /// IsLengthFixed and rely on consumedByteCount instead.
        /// </summary>
        public override uint GetByteLength()
        {
            throw new Exception(String.Format("The attribute type ({0}) is not length fixed.", DataType));
        }

        public override byte[] EncodeAttributeValue()
        {
            return Value.EncodeString();
        }

        /// <summary>
        /// Replaces Value with a newly decoded string object rather than filling in the existing
        /// one.
        /// </summary>
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            Value = CipStringN.DecodeString(binaryData, out consumedByteCount);
        }


        /// <summary>
        /// Clones Value as well, so the copy and the original never share the same string object.
        /// </summary>
        public override object Clone()
        {
            return new CipStringNAttribute
            {
                Id = this.Id,
                Type = this.Type,
                AccessRule = this.AccessRule,
                Value = (CipStringN)Value.Clone()
            };
        }


        /// <summary>
        /// Sets an empty string so EncodeAttributeValue and Clone do not hit a null Value on a new
        /// instance.
        /// </summary>
        private void Initialize()
        {
            DataType = CipAttributeDataType.STRINGN;
            Value = new CipStringN();
        }
    }
}
