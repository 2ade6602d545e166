/*
 * Wraps a CipString1 as an attribute whose encoded length depends on its content. Encoding,
 * decoding and copying are all handed to CipString1.
 */
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipStringTypes;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipStringAttribute : CipElementaryAttribute
    {
        public CipStringAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            Initialize();
        }

        public CipStringAttribute()
        {
            Initialize();
        }

        public CipString1 Value { get; set; }

        public override bool IsLengthFixed()
        {
            return false;
        }

        public override uint GetByteLength()
        {
            // A variable-length type has no size to report. Callers must check IsLengthFixed
            // first, as the bit helpers in CipParameterMappingBase do before adding up lengths.
            throw new System.Exception(string.Format("The attribute type ({0}) is not length fixed.", DataType));
        }

        public override byte[] EncodeAttributeValue()
        {
            return Value.EncodeString();
        }

        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // consumedByteCount is passed straight through from CipString1.DecodeString, since
            // only the string decoder knows how many bytes it read.
            Value = CipString1.DecodeString(binaryData, out consumedByteCount);
        }

        public override object Clone()
        {
            return new CipStringAttribute { Id = Id,
                                            Type = Type,
                                            AccessRule = AccessRule,
                                            Value = (CipString1) Value.Clone() };
        }

        private void Initialize()
        {
            DataType = CipAttributeDataType.STRING;
            // Starting with an empty CipString1 gives a new attribute a value to encode or clone
            // before anything is decoded into it.
            Value = new CipString1();
        }
    }
}
