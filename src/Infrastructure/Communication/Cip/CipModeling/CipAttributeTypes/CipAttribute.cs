/*
 * Abstract base for one CIP attribute. It holds the attribute's id, data type, class-or-instance
 * kind and access rule, and works out from the access rule whether the attribute can be read or
 * written. Subclasses encode and decode both the value and the type info. The single-argument
 * decode methods call the out-parameter overloads and discard the byte count those report.
 */
using System;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes
{
    public abstract class CipAttribute : ICloneable
    {
        public ushort Id { get; set; }

        public CipAttributeDataType DataType { get; set; }

        public CipAttributeType Type { get; set; }

        public CipAttributeAccessRule AccessRule { get; set; }


        /// <summary>
        /// Only Get and GetSet allow reading, so a Set-only attribute reports false.
        /// </summary>
        public bool IsReadable()
        {
            return AccessRule == CipAttributeAccessRule.Get
                || AccessRule == CipAttributeAccessRule.GetSet;
        }

        /// <summary>
        /// Only Set and GetSet allow writing, so a Get-only attribute reports false.
        /// </summary>
        public bool IsWriteable()
        {
            return AccessRule == CipAttributeAccessRule.Set
                || AccessRule == CipAttributeAccessRule.GetSet;
        }

        /// <summary>
        /// For callers that decode one attribute from the start of a buffer and don't need to know
        /// how many bytes it used.
        /// </summary>
        public void DecodeAttributeValue(byte[] binaryData)
        {
            int consumedByteCount;
            DecodeAttributeValue(binaryData, out consumedByteCount);
        }

        public void DecodeAttributeInfo(byte[] binaryData)
        {
            int consumedByteCount;
            DecodeAttributeInfo(binaryData, out consumedByteCount);
        }


        public abstract bool IsLengthFixed();


        /// <summary>
        /// Variable-length subclasses such as CipStringNAttribute throw here, so check
        /// IsLengthFixed before calling.
        /// </summary>
        public abstract uint GetByteLength();
        public abstract byte[] EncodeAttributeValue();
        public abstract void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount);
        public abstract byte[] EncodeAttributeInfo();
        public abstract void DecodeAttributeInfo(byte[] binaryData, out int consumedByteCount);
        public abstract object Clone();
    }
}
