/*
 * Holds an STIME attribute as a signed 32-bit integer, converted to and from bytes in CIP byte
 * order through BitOperations. Its length is fixed and given by the CipDatatypeByteLength.STIME
 * constant.
 */
using System;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipSTimeAttribute : CipElementaryAttribute
    {
        public CipSTimeAttribute(UInt16 id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            Initialize();
        }
        public CipSTimeAttribute()
        {
            Initialize();
        }


        #region Class Overrides

        public int Value { get; set; }

        #region Implementation of IBinaryDataInstance

        public override bool IsLengthFixed()
        {
            return true;
        }

        public override uint GetByteLength()
        {
            return CipDatatypeByteLength.STIME;
        }

        public override byte[] EncodeAttributeValue()
        {
            return Util.BitOperations.FromInt32(Value);
        }

        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // ToInt32 reads four bytes starting at offset 0, so binaryData must hold at least that
            // many. Bytes beyond them are left for the caller, which learns how many were used
            // from consumedByteCount.
            Value = Util.BitOperations.ToInt32(binaryData, 0);
            consumedByteCount = CipDatatypeByteLength.STIME;
        }
        #endregion
        #region Implementation of ICloneable

        public override object Clone()
        {
            var clonedAttribute = new CipSTimeAttribute
            {
                Id = Id,
                Type = Type,
                AccessRule = AccessRule,
                Value = Value
            };
            return clonedAttribute;
        }

        #endregion

        #endregion

        private void Initialize()
        {
            // Value keeps its default of zero, so only the data type needs setting.
            DataType = CipAttributeDataType.STIME;
        }

    }
}
