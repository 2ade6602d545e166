/*
 * Online parameter model for CIP devices that adds parameters whose default values are structure
 * or array attributes. Each add method creates the parameter by id, sets its default value, and
 * then applies the label, unit and access flags through SetBaseProperties.
 */
using MmSoftware.DtmManager.Globalization;
using MmSoftware.DtmManager.Parameter;
using MmSoftware.DtmManager.Parameter.Rules;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes;

namespace Zallanex.CIPLibrary.Communication.Cip.CipOnlineParameter
{
    public abstract class CipOnlineParameterModel : OnlineParameterModel
    {
        protected CipOnlineParameterModel()
            : base(new CipOnlineTypeContext(), ValueSource.Unspecified)
        {

        }

        public CipStructureOnlineParameter AddCipStructureParameter(string id, ResourceToken label, CipStructureAttribute value, ResourceToken unit, bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
        {
            // create
            var parameter = AddParameter<CipStructureOnlineParameter>(id);
            // The attribute object passed in is assigned as the default value; this method does
            // not clone it.
            parameter.DefaultValue = value;

            // remaining properties
            SetBaseProperties(parameter, label, unit, editable, readable, writable, insecure, isDynamic);

            // The new parameter is returned so the caller can set further properties on it.
            return parameter;
        }

        public CipArrayOnlineParameter AddCipArrayParameter(string id, ResourceToken label, CipArrayAttribute value, ResourceToken unit, bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
        {
            // create
            var parameter = AddParameter<CipArrayOnlineParameter>(id);
            // Same steps as the structure case: the parameter is created first, then its default
            // is set, then the shared properties are applied.
            parameter.DefaultValue = value;

            // remaining properties
            SetBaseProperties(parameter, label, unit, editable, readable, writable, insecure, isDynamic);

            return parameter;
        }
    }
}
