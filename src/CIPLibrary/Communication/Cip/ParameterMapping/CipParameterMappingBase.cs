/*
 * Links one parameter, found by its id, to an ordered list of CIP attribute mappings. Derived
 * classes turn the parameter's value into raw bytes and back through GetValue and SetValue.
 * SetErrorInfo marks the parameter insecure with an error text, which CipParameterMapping.SetValue
 * clears after a write. The bit helpers treat the attributes as packed one after another in list
 * order, so the order of AttributeMappings sets each attribute's offset.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MmSoftware.DtmManager.Parameter;
using MmSoftware.DtmManager.Parameter.ParameterAccess;
using MmSoftware.DtmManager.Parameter.Interfaces.Base;
using MmSoftware.DtmManager.Parameter.Types;

namespace Zallanex.CIPLibrary.Communication.Cip.ParameterMapping
{
    public abstract class CipParameterMappingBase
    {
        protected CipParameterMappingBase(string parameterId)
        {
            ParameterId = parameterId;
            AttributeMappings = new List<CipAttributeMapping>();
        }

        public string ParameterId { get; private set; }

        public List<CipAttributeMapping> AttributeMappings { get; private set; }

        public abstract Byte[] GetValue(IParameterAccess parameterAccess);

        public abstract void SetValue(Byte[] rawData, IParameterAccess parameterAccess);

        public void SetErrorInfo(string errorInfo, IParameterAccess parameterAccess)
        {
            if (parameterAccess == null)
            {
                throw new ArgumentNullException("parameterAccess");
            }

            // A parameter that is missing, or that has no online properties, is skipped without an
            // error.
            var parameter = parameterAccess.AllParameters.FirstOrDefault(it => it.Id == ParameterId) as IOnlineProperties;

            if (parameter != null)
            {
                parameter.ErrorInfo = errorInfo;
                parameter.IsInsecure = true;
            }

        }

        public int GetBitPositionOfAttribute(CipAttributeMapping attributeMapping)
        {
            if (AttributeMappings.All(item => !item.Equals(attributeMapping)))
            {
                throw new Exception("No attribute found in the parameter mapping.");
            }

            // An offset is only defined when every attribute in the list has a fixed length, not
            // only the ones before the target.
            if (AttributeMappings.Any(item => !item.GetCipAttribute().IsLengthFixed()))
            {
                throw new Exception("Cannot calculate attribute bit position because there is variable length attribute.");
            }

            var position = 0;
            // Sums the bit lengths of the attributes before the first one equal to the target. For
            // example, with lengths 16, 32 and 8, the third attribute starts at bit 48.
            foreach (var item in AttributeMappings)
            {
                if (item.Equals(attributeMapping))
                {
                    break;
                }

                position += item.BitLength;
            }

            return position;
        }

        public int GetBitLengthOfAttribute(CipAttributeMapping attributeMapping)
        {
            if (AttributeMappings.All(item => !item.Equals(attributeMapping)))
            {
                throw new Exception("No attribute found in the parameter mapping.");
            }

            // If the list holds equal duplicates, Find returns the first one.
            return AttributeMappings.Find(item => item.Equals(attributeMapping)).BitLength;
        }
    }
}
