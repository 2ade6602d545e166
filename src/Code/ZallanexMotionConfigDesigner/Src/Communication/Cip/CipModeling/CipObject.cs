/*
 * Describes one CIP class by its class code. It records the attributes at class and instance
 * level, the get and set services each level supports, and the attribute layouts used by
 * Get_Attributes_All and Set_Attributes_All at each level. Every list is created once in the
 * constructor and never replaced, so the properties hand out the live lists and callers fill them
 * in place. The four Set…Services methods are the only code here that checks service codes. Each
 * one checks the whole list first and only then replaces the stored contents.
 */
using System.Collections.Generic;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes;
using Fdt.Communication.Cip;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling
{
    public class CipObject
    {
        /// <summary>
        /// Starts with every list empty. Only the class code is fixed here, and it cannot change
        /// afterwards.
        /// </summary>
        public CipObject(ushort classCode)
        {
            ClassCode = classCode;

            _classAttributes = new List<CipAttribute>();
            _instanceAttributes = new List<CipAttribute>();

            _classGetServices = new List<CipTransactionRequest.ServiceCodes>();
            _classSetServices = new List<CipTransactionRequest.ServiceCodes>();
            _instanceGetServices = new List<CipTransactionRequest.ServiceCodes>();
            _instanceSetServices = new List<CipTransactionRequest.ServiceCodes>();

            _structureOfClassGetAttributesAll = new List<CipAttribute>();
            _structureOfClassSetAttributesAll = new List<CipAttribute>();
            _structureOfInstanceGetAttributesAll = new List<CipAttribute>();
            _structureOfInstanceSetAttributesAll = new List<CipAttribute>();
        }

        public ushort ClassCode
        {
            private set;
            get;
        }

        /// <summary>
        /// Returns the stored list itself, so anything the caller adds becomes part of this object.
        /// </summary>
        public List<CipAttribute> ClassAttributes
        {
            get { return _classAttributes; }
        }
        public List<CipAttribute> InstanceAttributes
        {
            get { return _instanceAttributes; }
        }

        /// <summary>
        /// Items added directly through this list do not pass the get-service check that
        /// SetClassGetServices applies.
        /// </summary>
        public IList<CipTransactionRequest.ServiceCodes> ClassGetServices
        {
            get { return _classGetServices; }
        }
        public IList<CipTransactionRequest.ServiceCodes> ClassSetServices
        {
            get { return _classSetServices; }
        }
        public IList<CipTransactionRequest.ServiceCodes> InstanceGetServices
        {
            get { return _instanceGetServices; }
        }
        public IList<CipTransactionRequest.ServiceCodes> InstanceSetServices
        {
            get { return _instanceSetServices; }
        }

        /// <summary>
        /// Filled in place by callers; nothing in this class reads these layout lists.
        /// </summary>
        public List<CipAttribute> StructureOfClassGetAttributesAll
        {
            get { return _structureOfClassGetAttributesAll; }
        }
        public List<CipAttribute> StructureOfClassSetAttributesAll
        {
            get { return _structureOfClassSetAttributesAll; }
        }
        public List<CipAttribute> StructureOfInstanceGetAttributesAll
        {
            get { return _structureOfInstanceGetAttributesAll; }
        }
        public List<CipAttribute> StructureOfInstanceSetAttributesAll
        {
            get { return _structureOfInstanceSetAttributesAll; }
        }

        /// <summary>
        /// The check runs before Clear, so a list with one invalid code throws and leaves the
        /// previous services unchanged. If the argument is the very list that ClassGetServices
        /// returned, Clear empties it before AddRange copies it, and the result is empty.
        /// </summary>
        public void SetClassGetServices(IList<CipTransactionRequest.ServiceCodes> classGetServices)
        {
            CheckGetServices(classGetServices);

            _classGetServices.Clear();
            _classGetServices.AddRange(classGetServices);
        }
        public void SetClassSetServices(IList<CipTransactionRequest.ServiceCodes> classSetServices)
        {
            CheckSetServices(classSetServices);

            _classSetServices.Clear();
            _classSetServices.AddRange(classSetServices);
        }
        public void SetInstanceGetServices(IList<CipTransactionRequest.ServiceCodes> instanceGetServices)
        {
            CheckGetServices(instanceGetServices);

            _instanceGetServices.Clear();
            _instanceGetServices.AddRange(instanceGetServices);
        }
        /// <summary>
        /// Follows the same check-then-replace order as SetClassGetServices, using the set-service
        /// rule.
        /// </summary>
        public void SetInstanceSetServices(IList<CipTransactionRequest.ServiceCodes> instanceSetServices)
        {
            CheckSetServices(instanceSetServices);

            _instanceSetServices.Clear();
            _instanceSetServices.AddRange(instanceSetServices);
        }

        /// <summary>
        /// Stops at the first code that is not one of the three get services. A null list throws
        /// NullReferenceException from the foreach.
        /// </summary>
        private void CheckGetServices(IEnumerable<CipTransactionRequest.ServiceCodes> getServices)
        {
            foreach (CipTransactionRequest.ServiceCodes item in getServices) {
                if (!IsValidGetService(item)) {
                    string exceptionMessage = string.Format("The specified common service (code:{0}) is not a valid get service!" +
                        "\nPossible services: Get_Attributes_All, Get_Attribute_List, Get_Attribute_Single.", item);
                    throw new Fdt.FdtInvalidValueException(exceptionMessage);
                }
            }
        }
        private void CheckSetServices(IEnumerable<CipTransactionRequest.ServiceCodes> setServices)
        {
            foreach (CipTransactionRequest.ServiceCodes item in setServices) {
                if (!IsValidSetService(item)) {
                    string exceptionMessage = string.Format("The specified common service (code:{0}) is not a valid set service!" +
                        "\nPossible services: Set_Attributes_All, Set_Attribute_List, Set_Attribute_Single.", item);
                    throw new Fdt.FdtInvalidValueException(exceptionMessage);
                }
            }
        }
        /// <summary>
        /// For example, GetAttributeSingle is accepted, while SetAttributeSingle falls through to
        /// default and is refused.
        /// </summary>
        private bool IsValidGetService(CipTransactionRequest.ServiceCodes getService)
        {
            switch (getService) {
                case CipTransactionRequest.ServiceCodes.GetAttributesAll:
                case CipTransactionRequest.ServiceCodes.GetAttributeList:
                case CipTransactionRequest.ServiceCodes.GetAttributeSingle: {
                        return true;
                    }
                default: {
                        return false;
                    }
            }
        }
        /// <summary>
        /// Mirrors IsValidGetService for the three set services.
        /// </summary>
        private bool IsValidSetService(CipTransactionRequest.ServiceCodes setService)
        {
            switch (setService) {
                case CipTransactionRequest.ServiceCodes.SetAttributesAll:
                case CipTransactionRequest.ServiceCodes.SetAttributeList:
                case CipTransactionRequest.ServiceCodes.SetAttributeSingle: {
                        return true;
                    }
                default: {
                        return false;
                    }
            }
        }

        /// <summary>
        /// The fields are readonly references: the list objects stay the same for the object's
        /// whole life even though their contents change.
        /// </summary>
        private readonly List<CipAttribute> _classAttributes;
        private readonly List<CipAttribute> _instanceAttributes;

        private readonly List<CipTransactionRequest.ServiceCodes> _classGetServices;
        private readonly List<CipTransactionRequest.ServiceCodes> _classSetServices;
        private readonly List<CipTransactionRequest.ServiceCodes> _instanceGetServices;
        private readonly List<CipTransactionRequest.ServiceCodes> _instanceSetServices;

        /// <summary>
        /// Kept apart from the attribute lists, so the layout of an Attributes_All request need not
        /// match the full attribute set.
        /// </summary>
        private readonly List<CipAttribute> _structureOfClassGetAttributesAll;
        private readonly List<CipAttribute> _structureOfClassSetAttributesAll;
        private readonly List<CipAttribute> _structureOfInstanceGetAttributesAll;
        private readonly List<CipAttribute> _structureOfInstanceSetAttributesAll;
    }
}
