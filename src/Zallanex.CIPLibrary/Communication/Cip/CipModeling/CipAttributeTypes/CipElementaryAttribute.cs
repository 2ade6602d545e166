/*
 * Base for attributes whose value is a single elementary CIP type, such as an integer, real, time
 * or string. Its type info is just one data type byte. Encoding that info writes DataType as one
 * byte, and decoding it consumes one byte without reading it, because each concrete subclass fixes
 * its own DataType. The static factory turns a data type into a new, empty subclass instance.
 * TransactionBuilderBase.CreateCipAttribute uses it for every type that is neither a formal
 * structure nor a formal array.
 */
using System;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes
{
    public abstract class CipElementaryAttribute : CipAttribute
    {
        /// <summary>
        /// Sets only the identity fields. DataType is set by each subclass; the subclasses shown
        /// here do it in their Initialize method.
        /// </summary>
        protected CipElementaryAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule)
        {
            Id = id;
            Type = type;
            AccessRule = accessRule;
        }

        /// <summary>
        /// Used by the factory and by the subclasses' Clone methods. Id, Type and AccessRule keep
        /// their defaults until the caller assigns them.
        /// </summary>
        protected CipElementaryAttribute()
        {
        }


        /// <summary>
        /// The info is a single byte holding the numeric value of the DataType enum.
        /// </summary>
        public override byte[] EncodeAttributeInfo()
        {
            return new[]
            {
                (byte) DataType
            };
        }

        /// <summary>
        /// Always reports one consumed byte and neither reads the array nor checks its length, so
        /// even an empty array yields 1. The concrete class already determines the data type.
        /// </summary>
        public override void DecodeAttributeInfo(byte[] binaryData, out int consumedByteCount)
        {
            consumedByteCount = 1;
        }


        /// <summary>
        /// The returned instance has a default value and no id, type or access rule; the caller
        /// must copy those in. Any data type not listed, including FormalStructure and FormalArray,
        /// falls through to the exception.
        /// </summary>
        public static CipElementaryAttribute CreateAttribute(CipAttributeDataType attributeDataType)
        {
            switch (attributeDataType)
            {
                case CipAttributeDataType.BOOL:
                    return new CipElementaryAttributeTypes.CipBoolAttribute();
                case CipAttributeDataType.SINT:
                    return new CipElementaryAttributeTypes.CipSIntAttribute();
                case CipAttributeDataType.INT:
                    return new CipElementaryAttributeTypes.CipIntAttribute();
                case CipAttributeDataType.DINT:
                    return new CipElementaryAttributeTypes.CipDIntAttribute();
                case CipAttributeDataType.LINT:
                    return new CipElementaryAttributeTypes.CipLIntAttribute();
                case CipAttributeDataType.USINT:
                    return new CipElementaryAttributeTypes.CipUSIntAttribute();
                case CipAttributeDataType.UINT:
                    return new CipElementaryAttributeTypes.CipUIntAttribute();
                case CipAttributeDataType.UDINT:
                    return new CipElementaryAttributeTypes.CipUDIntAttribute();
                case CipAttributeDataType.ULINT:
                    return new CipElementaryAttributeTypes.CipULIntAttribute();
                case CipAttributeDataType.REAL:
                    return new CipElementaryAttributeTypes.CipRealAttribute();
                case CipAttributeDataType.LREAL:
                    return new CipElementaryAttributeTypes.CipLRealAttribute();
                case CipAttributeDataType.STIME:
                    return new CipElementaryAttributeTypes.CipSTimeAttribute();
                case CipAttributeDataType.DATE:
                    return new CipElementaryAttributeTypes.CipDateAttribute();
                case CipAttributeDataType.TIME_OF_DAY:
                    return new CipElementaryAttributeTypes.CipTimeOfDayAttribute();
                case CipAttributeDataType.DATE_AND_TIME:
                    return new CipElementaryAttributeTypes.CipDateAndTimeAttribute();
                case CipAttributeDataType.STRING:
                    return new CipElementaryAttributeTypes.CipStringAttribute();
                case CipAttributeDataType.BYTE:
                    return new CipElementaryAttributeTypes.CipByteAttribute();
                case CipAttributeDataType.WORD:
                    return new CipElementaryAttributeTypes.CipWordAttribute();
                case CipAttributeDataType.DWORD:
                    return new CipElementaryAttributeTypes.CipDWordAttribute();
                case CipAttributeDataType.LWORD:
                    return new CipElementaryAttributeTypes.CipLWordAttribute();
                case CipAttributeDataType.STRING2:
                    return new CipElementaryAttributeTypes.CipString2Attribute();
                case CipAttributeDataType.FTIME:
                    return new CipElementaryAttributeTypes.CipFTimeAttribute();
                case CipAttributeDataType.LTIME:
                    return new CipElementaryAttributeTypes.CipLTimeAttribute();
                case CipAttributeDataType.ITIME:
                    return new CipElementaryAttributeTypes.CipITimeAttribute();
                case CipAttributeDataType.STRINGN:
                    return new CipElementaryAttributeTypes.CipStringNAttribute();
                case CipAttributeDataType.SHORT_STRING:
                    return new CipElementaryAttributeTypes.CipShortStringAttribute();
                case CipAttributeDataType.TIME:
                    return new CipElementaryAttributeTypes.CipTimeAttribute();
                case CipAttributeDataType.EPATH:
                    return new CipElementaryAttributeTypes.CipEPathAttribute();
                case CipAttributeDataType.ENGUNIT:
                    return new CipElementaryAttributeTypes.CipEngUnitAttribute();
                case CipAttributeDataType.STRINGI:
                    return new CipElementaryAttributeTypes.CipStringIAttribute();
            }

            // The message includes the enum value that could not be mapped, which helps trace
            // which attribute definition failed.
            throw new Exception(string.Format("Cannot decode the specified CIP attribute data type: {0}", attributeDataType));
        }
    }
}
