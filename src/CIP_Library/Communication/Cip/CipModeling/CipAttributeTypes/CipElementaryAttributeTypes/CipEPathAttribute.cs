/*
 * Holds an EPATH attribute value as an opaque byte array of variable length: decoding copies and
 * consumes the whole input buffer, and encoding returns a copy. Both constructors set the data
 * type and an empty value before anything else runs. Because the length is not fixed, callers must
 * check IsLengthFixed before asking for GetByteLength, which throws for this type.
 */
using System;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes
{
    public class CipEPathAttribute : CipElementaryAttribute
    {
        public CipEPathAttribute(UInt16 id, CipAttributeType type, CipAttributeAccessRule accessRule)
            : base(id, type, accessRule)
        {
            Initialize();
        }
        public CipEPathAttribute()
        {
            Initialize();
        }


        #region Class Overrides

        public byte[] Value { get; set; }
        #region Implementation of IBinaryDataInstance

        public override bool IsLengthFixed()
        {
            return false;
        }

        public override uint GetByteLength()
        {
            // The size is only known from the length of the encoded array.
            throw new Exception(string.Format("The attribute type ({0}) is not length fixed.", DataType));
        }

        public override byte[] EncodeAttributeValue()
        {
            return (byte[]) Value.Clone();
        }

        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            // The whole buffer is taken as the path, so any bytes after it in binaryData become
            // part of Value too. The copy keeps later changes to the caller's buffer out of Value.
            Value = (byte[]) binaryData.Clone();
            consumedByteCount = Value.Length;
        }

        #endregion

        #region Implementation of ICloneable

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override object Clone()
        {
            var clonedAttribute = new CipEPathAttribute
                                      {
                                          Id = Id,
                                          Type = Type,
                                          AccessRule = AccessRule,
                                          Value = (byte[])Value.Clone()
                                      };
            return clonedAttribute;
        }
        #endregion

        #endregion

        private void Initialize()
        {
            DataType = CipAttributeDataType.EPATH;
            Value = new byte[0];
        }

    }
}
