/*
 * Models a CIP attribute that holds one signed 8-bit value. It reports a fixed byte length,
 * encodes Value through BitOperations and decodes it from the first byte of the given buffer. Both
 * constructors call Initialize, so DataType is SINT however the object is created.
 */
namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    using Util;

    public class CipSIntAttribute : CipElementaryAttribute
    {
        public CipSIntAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            Initialize();
        }

        public CipSIntAttribute()
        {
            Initialize();
        }

        public sbyte Value { get; set; }

        public override bool IsLengthFixed()
        {
            return true;
        }

        public override uint GetByteLength()
        {
            return CipDatatypeByteLength.SINT;
        }

        public override byte[] EncodeAttributeValue()
        {
            return BitOperations.FromSByte(Value);
        }

        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            Value = BitOperations.ToSByte(binaryData, 0);
            // Reports CipDatatypeByteLength.SINT as consumed, whatever the length of binaryData,
            // so a caller walking a reply moves past exactly this value.
            consumedByteCount = CipDatatypeByteLength.SINT;
        }

        public override object Clone()
        {
            // The parameterless constructor runs Initialize, so the copy gets DataType SINT
            // without it being assigned here.
            return new CipSIntAttribute
            {
                Id = Id,
                Type = Type,
                AccessRule = AccessRule,
                Value = Value
            };
        }

        private void Initialize()
        {
            DataType = CipAttributeDataType.SINT;
        }
    }
}
