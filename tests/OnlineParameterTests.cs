/*
 * Checks that a CipOnlineParameterModel subclass registers structure and array parameters by name,
 * and that each parameter keeps its label, unit, flags and default value. Values set later must
 * match the kind of the parameter, structure or array.
 */
using System;
using System.Linq;
using MmSoftware.DtmManager.Globalization;
using MmSoftware.DtmManager.Parameter.Interfaces.Base;
using Xunit;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes.CipElementaryAttributeTypes;
using Zallanex.CIPLibrary.Communication.Cip.CipOnlineParameter;

namespace Zallanex.CIPLibrary.Tests
{
    public class OnlineParameterTests
    {
        private static readonly ResourceToken Label = new ResourceToken();
        private static readonly ResourceToken Unit = new ResourceToken();

        /// <summary>
        /// The five flags map in order to IsEditable, IsReadable, IsWriteable, IsInsecure and
        /// IsDynamic, as the assertions below read them back.
        /// </summary>
        private class DriveParameters : CipOnlineParameterModel
        {
            public DriveParameters()
            {
                AddCipStructureParameter("limits", Label, new CipStructureAttribute(new CipAttribute[] { new CipUIntAttribute() }), Unit,
                    true, true, false, true, false);
                AddCipArrayParameter("ratios", Label, new CipArrayAttribute(2, new CipUSIntAttribute()), Unit,
                    false, true, true, false, true);
            }
        }

        [Fact]
        public void ModelHoldsStructureAndArrayParametersWithTheirProperties()
        {
            var model = new DriveParameters();

            // GetParameter looks a parameter up by the name given at registration, and the casts
            // show which parameter class each Add method creates.
            var limits = (CipStructureOnlineParameter)model.GetParameter("limits");
            var ratios = (CipArrayOnlineParameter)model.GetParameter("ratios");

            Assert.Equal(2, model.AllParameters.Count());
            Assert.Same(Label, limits.Label);
            Assert.Same(Unit, ratios.Unit);
            Assert.True(limits.IsEditable && limits.IsReadable && !limits.IsWriteable && limits.IsInsecure && !limits.IsDynamic);
            Assert.True(!ratios.IsEditable && ratios.IsReadable && ratios.IsWriteable && !ratios.IsInsecure && ratios.IsDynamic);
            // The default value reflects the attribute passed at registration, so its structure
            // data type and its element count of 2 carry over.
            Assert.Equal(CipAttributeDataType.FormalStructure, limits.DefaultValue.DataType);
            Assert.Equal(2, ratios.DefaultValue.ElementCount);
            // The value stays null until SetValue is called; the default value is not used as the
            // current value.
            Assert.Null(limits.GetValue());
        }

        [Fact]
        public void ParameterValuesAreTypeChecked()
        {
            var model = new DriveParameters();
            // Both parameters are used through IValueProperties, so the type check tested below
            // has to come from SetValue itself and not from the static type of the argument.
            var limits = (IValueProperties)model.GetParameter("limits");
            var ratios = (IValueProperties)model.GetParameter("ratios");
            var structure = new CipStructureAttribute(new CipAttribute[] { new CipUIntAttribute() });
            var array = new CipArrayAttribute(2, new CipUSIntAttribute());

            limits.SetValue(structure);
            ratios.SetValue(array);

            Assert.Same(structure, limits.GetValue());
            Assert.Same(array, ratios.GetValue());
            // Passing an array to the structure parameter, or a structure to the array parameter,
            // throws ArgumentException.
            Assert.Throws<ArgumentException>(() => limits.SetValue(array));
            Assert.Throws<ArgumentException>(() => ratios.SetValue(structure));
            // The rejected call leaves the earlier value in place, and the typed Value property
            // shows the same instance.
            Assert.Same(array, ((CipArrayOnlineParameter)ratios).Value);
        }
    }
}
