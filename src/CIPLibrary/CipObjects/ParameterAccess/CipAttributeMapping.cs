/*
 * Binds one attribute id of a CipObject, on its class or instance side, to an address, the get and
 * set services allowed for it, and a bit position and length within its value. The constructor
 * checks every service before storing anything. A service passes only if the object declares it
 * for that side and it is one of the three attribute get or set services; otherwise
 * FdtInvalidValueException is thrown. Lookups of the attribute model, its byte length and the
 * Get/Set_Attributes_All structures all pick the side from AttributeType. Equality uses id, type,
 * address and bit position, and bit length only for fixed-length attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fdt.Communication.Cip;
using Fdt.Cip;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes;
using Zallanex.CIPLibrary.Communication.Cip.Util;
using static Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeType;

namespace Zallanex.CIPLibrary.Communication.Cip.ParameterMapping
{
    public class CipAttributeMapping : IEquatable<CipAttributeMapping>
    {
        private readonly CipObject _cipObject;

        private readonly List<CipTransactionRequest.ServiceCodes> _cipGetServices;

        private readonly List<CipTransactionRequest.ServiceCodes> _cipSetServices;

        public CipAttributeMapping(ushort attributeId, CipObject cipObject, CipAttributeType attributeType, ObjectAddress address, IList<CipTransactionRequest.ServiceCodes> cipGetServices, IList<CipTransactionRequest.ServiceCodes> cipSetServices, int bitPosition, int bitLength)
        {
            // Runs before any field is assigned. With a null cipObject every listed service fails,
            // but empty service lists pass the check.
            CheckServices(cipGetServices, cipSetServices, cipObject, attributeType);

            AttributeId = attributeId;
            _cipObject = cipObject;
            AttributeType = attributeType;
            Address = address;
            // ToList stores new lists, so later changes to the caller's collections do not alter
            // the services this mapping reports.
            _cipGetServices = cipGetServices.ToList();
            _cipSetServices = cipSetServices.ToList();
            BitPosition = bitPosition;
            BitLength = bitLength;

            // A negative bit length stands for the whole value. For a fixed-length attribute it
            // becomes the full size in bits, e.g. a 4-byte attribute gives 4 *
            // CipConstants.BitLengthOfOneByte. A variable-length attribute keeps the negative
            // value. Because of the && short-circuit, the attribute is looked up only when
            // BitLength is negative.
            if (BitLength < 0 && GetCipAttribute().IsLengthFixed())
            {
                BitLength = (int)GetCipAttribute().GetByteLength() * CipConstants.BitLengthOfOneByte;
            }
        }

        public ushort AttributeId { get; private set; }

        public CipAttributeType AttributeType { get; private set; }

        public ObjectAddress Address { get; private set; }

        public IEnumerable<CipTransactionRequest.ServiceCodes> CipGetServices => _cipGetServices;

        public IEnumerable<CipTransactionRequest.ServiceCodes> CipSetServices => _cipSetServices;

        public int BitPosition { get; private set; }

        public int BitLength { get; private set; }

        public bool Equals(CipAttributeMapping other)
        {
            if (other == null)
            {
                return false;
            }

            // The CipObject and the service lists are not compared. The fixed-length test uses
            // this instance's attribute, so two mappings of a variable-length attribute are equal
            // whatever their BitLength.
            return AttributeId == other.AttributeId &&
                   AttributeType == other.AttributeType &&
                   CipTypeComparer.AreObjectAddressesEqual(Address, other.Address) &&
                   BitPosition == other.BitPosition &&
                   (!GetCipAttribute().IsLengthFixed() || BitLength == other.BitLength);
        }

        /// <summary>
        /// Only used when refresh address.
        /// </summary>
        public void UpdateAddress(ObjectAddress address)
        {
            // Replaces only the address. Id, type, bits and services keep the values checked by
            // the constructor.
            Address = address;
        }

        public CipObject GetCipObject()
        {
            return _cipObject;
        }

        public IList<CipAttribute> GetCipObjectAttributes()
        {
            // Only ClassAttribute selects the class list; every other AttributeType value selects
            // the instance list.
            return AttributeType == ClassAttribute
                ? _cipObject.ClassAttributes
                : _cipObject.InstanceAttributes;
        }

        public CipAttribute GetCipAttribute()
        {
            var attributes = GetCipObjectAttributes();
            // First throws InvalidOperationException when the chosen side has no attribute with
            // AttributeId. If several attributes share the id, the first one in the list is
            // returned.
            return attributes.First(item => item.Id == AttributeId);
        }

        public uint GetCipAttributeByteLength()
        {
            return GetCipAttribute().GetByteLength();
        }

        public IList<CipAttribute> GetStructureOfGetAttributesAll()
        {
            // Picks the member layout that a Get_Attributes_All reply has on the side named by
            // AttributeType.
            return AttributeType == ClassAttribute
                ? _cipObject.StructureOfClassGetAttributesAll
                : _cipObject.StructureOfInstanceGetAttributesAll;
        }

        public IList<CipAttribute> GetStructureOfSetAttributesAll()
        {
            return AttributeType == ClassAttribute
                ? _cipObject.StructureOfClassSetAttributesAll
                : _cipObject.StructureOfInstanceSetAttributesAll;
        }

        public int GetByteLength()
        {
            // Only fixed-length attributes have a byte length here; a variable-length one throws
            // instead of returning a size.
            if (!GetCipAttribute().IsLengthFixed())
            {
                throw new Exception("The attribute length is not fixed.");
            }

            var byteLength = BitLength / CipConstants.BitLengthOfOneByte;
            // Rounds a partial byte up. For example, if BitLengthOfOneByte is 8, a BitLength of 10
            // gives 10 / 8 = 1 with remainder 2, so the result is 2 bytes.
            byteLength = (BitLength % CipConstants.BitLengthOfOneByte) != 0 ? byteLength + 1 : byteLength;

            return byteLength;
        }

        private void CheckServices(IEnumerable<CipTransactionRequest.ServiceCodes> getServices,
            IEnumerable<CipTransactionRequest.ServiceCodes> setServices,
            CipObject cipObject, CipAttributeType attributeType)
        {
            // Get services are checked first, so when both lists hold an invalid service, the get
            // error is the one reported.
            CheckGetServices(getServices, cipObject, attributeType);
            CheckSetServices(setServices, cipObject, attributeType);
        }

        private void CheckGetServices(IEnumerable<CipTransactionRequest.ServiceCodes> getServices,
            CipObject cipObject, CipAttributeType attributeType)
        {
            foreach (var getService in getServices)
            {
                if (!IsValidGetService(getService, cipObject, attributeType))
                {
                    var errorMessage = string.Format("The specified common service (code:{0}) which is used to get the attribute value is invalid!\n" +
                                                     "Possible services: Get_Attributes_All, Get_Attribute_List, Get_Attribute_Single.",
                                                     getService);
                    throw new Fdt.FdtInvalidValueException(errorMessage);
                }
            }
        }

        private void CheckSetServices(IEnumerable<CipTransactionRequest.ServiceCodes> setServices,
            CipObject cipObject, CipAttributeType attributeType)
        {
            foreach (var setService in setServices)
            {
                if (!IsValidSetService(setService, cipObject, attributeType))
                {
                    var errorMessage = string.Format("The specified common service (code:{0}) which is used to set the attribute value is invalid!\n" +
                                                     "Possible services: Set_Attributes_All, Set_Attribute_List, Set_Attribute_Single.",
                                                     setService);
                    throw new Fdt.FdtInvalidValueException(errorMessage);
                }
            }
        }

        private bool IsValidGetService(CipTransactionRequest.ServiceCodes getService, CipObject cipObject, CipAttributeType attributeType)
        {
            // Both conditions must hold. A service the object declares but that is not one of the
            // three attribute getters is still rejected by the switch below. A getter the object
            // does not declare for this side fails here.
            if (cipObject == null || !GetCipObjectGetServices(cipObject, attributeType).Contains(getService))
            {
                return false;
            }

            switch (getService)
            {
                case CipTransactionRequest.ServiceCodes.GetAttributesAll:
                case CipTransactionRequest.ServiceCodes.GetAttributeSingle:
                case CipTransactionRequest.ServiceCodes.GetAttributeList:
                    return true;
                default:
                    return false;
            }
        }

        private bool IsValidSetService(CipTransactionRequest.ServiceCodes setService, CipObject cipObject, CipAttributeType attributeType)
        {
            // Mirrors the get check: the object must declare the service for this side, and it
            // must be one of the three attribute setters.
            if (cipObject == null || !GetCipObjectSetServices(cipObject, attributeType).Contains(setService))
            {
                return false;
            }

            switch (setService)
            {
                case CipTransactionRequest.ServiceCodes.SetAttributesAll:
                case CipTransactionRequest.ServiceCodes.SetAttributeSingle:
                case CipTransactionRequest.ServiceCodes.SetAttributeList:
                    return true;
                default:
                    return false;
            }
        }

        private IList<CipTransactionRequest.ServiceCodes> GetCipObjectGetServices(CipObject cipObject, CipAttributeType attributeType)
        {
            // Uses the same rule as GetCipObjectAttributes: ClassAttribute selects class services,
            // and any other type selects instance services.
            return attributeType == ClassAttribute
                ? cipObject.ClassGetServices
                : cipObject.InstanceGetServices;
        }

        private IList<CipTransactionRequest.ServiceCodes> GetCipObjectSetServices(CipObject cipObject, CipAttributeType attributeType)
        {
            return attributeType == ClassAttribute
                ? cipObject.ClassSetServices
                : cipObject.InstanceSetServices;
        }
    }
}
