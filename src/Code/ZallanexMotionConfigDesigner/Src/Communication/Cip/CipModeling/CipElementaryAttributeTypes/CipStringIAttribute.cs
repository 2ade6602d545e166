/*
 * Wraps a CipStringI value as a variable-length attribute, passing encoding and decoding on to
 * CipStringI, which also reports how many bytes a decode used. Because the length is not fixed,
 * GetByteLength always throws, and any structure containing this attribute is not fixed-length
 * either.
 */
using System;

using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipStringTypes;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipStringIAttribute : CipElementaryAttribute
    {
        public CipStringIAttribute(UInt16 id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            Initialize();
        }
        public CipStringIAttribute()
        {
            Initialize();
        }

        public CipStringI Value { set; get; }

        public override bool IsLengthFixed()
        {
            return false;
        }
        public override UInt32 GetByteLength()
        {
            throw new Exception(string.Format("The attribute type ({0}) is not length fixed.", DataType));
        }
        public override byte[] EncodeAttributeValue()
        {
            return Value.EncodeString();
        }
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            Value = CipStringI.DecodeString(binaryData, out consumedByteCount);
        }

        public override object Clone()
        {
            return new CipStringIAttribute() {
                Id = Id,
                Type = Type,
                AccessRule = AccessRule,
                Value = (CipStringI)Value.Clone()
            };
        }

        private void Initialize()
        {
            DataType = CipAttributeDataType.STRINGI;
            // A default string is set so that encoding and Clone have a value to work on before
            // anything is decoded.
            Value = new CipStringI();
        }
    }
}
