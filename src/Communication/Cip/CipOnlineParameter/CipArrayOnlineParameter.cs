namespace Zallanex.CIPLibrary.Communication.Cip.CipOnlineParameter
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    using CipModeling.CipAttributeTypes;

    using MmSoftware.DtmManager.Globalization;
    using MmSoftware.DtmManager.Parameter.Rules;
    using MmSoftware.DtmManager.Parameter.Serialization;
    using MmSoftware.DtmManager.Parameter.Types;

    /// <summary>
    /// The CIP Array Online Parameter type.
    /// </summary>
    /// <seealso cref="MmSoftware.DtmManager.Parameter.Types.TypeParameterBase" />
    /// <seealso cref="MmSoftware.DtmManager.Parameter.Interfaces.Base.IDistinctValueProperties{CipArrayAttribute}" />
    public class CipArrayOnlineParameter : TypeParameterBase, ICipArrayAttributeOnlineParameter
    {
        /// <summary>
        /// The property indexes of the values managed by this parameter.
        /// </summary>
        private enum ArrayOnlineParameterValuesToInt
        {
            /// <summary>
            /// These numbers are the slot indexes handed to GetInternalValue and SetInternalValue.
            /// Renumbering an entry moves its property to another stored slot. The indexes 6, 12,
            /// 13, 15, 16 and 17 are not used by this class.
            /// </summary>
            IsEditable = 1,
            IsReadable = 2,
            IsWriteable = 3,
            Label = 4,
            Unit = 5,
            IsInsecure = 7,
            IsDynamic = 8,
            IsValid = 9,
            ErrorInfo = 10,
            ValidationError = 11,
            Value = 14,
            DefaultValue = 18,
            DistinctValues = 19,
            Visible = 20,
            Description = 21
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CipArrayOnlineParameter" /> class.
        /// </summary>
        /// <param name="valueSource">The value source.</param>
        public CipArrayOnlineParameter(ValueSource valueSource)
            : base(valueSource)
        {
        }

        /// <summary>
        /// Gets the value of this property as CipArrayAttribute instance.
        /// </summary>
        /// <returns>The "object" instance.</returns>
        public new object GetValue()
        {
            // This shares slot 14 with the typed Value property. Because it is declared with new,
            // a call through a base-typed reference reaches the base GetValue instead of this one.
            return base.GetInternalValue<object>((int)ArrayOnlineParameterValuesToInt.Value);
        }

        /// <summary>
        /// Sets the value of this property as CipArrayAttribute instance.
        /// </summary>
        /// <param name="value">The "object" instance that should be set.</param>
        /// <exception cref="ArgumentException">Thrown if value is not of type <see cref="CipArrayAttribute"/>.</exception>
        public new void SetValue(object value)
        {
            // The is test is false for null, so a null value is rejected along with any
            // non-CipArrayAttribute.
            if (value is CipArrayAttribute == false)
            {
                throw new ArgumentException("Invalid value type for CipArrayOnlineParameter.");
            }

            // This writes the same slot as the Value property setter. That setter performs no
            // check of its own, so a null can still be stored through it.
            base.SetInternalValue((int)ArrayOnlineParameterValuesToInt.Value, value);
        }

        /// <summary>
        /// Gets or sets the label of this parameter.
        /// </summary>
        /// <value>
        /// The resource token.
        /// </value>
        public ResourceToken Label
        {
            // Label, Description and Unit are stored as resource tokens, not as resolved text.
            get { return GetInternalValue<ResourceToken>((int)ArrayOnlineParameterValuesToInt.Label); }
            set { SetInternalValue((int)ArrayOnlineParameterValuesToInt.Label, value); }
        }

        /// <summary>
        /// Elements to be supported by IOnlineProperties derivations
        /// Gets the description for this parameter and the shown parameter value.
        /// Description is in general managed by the device on top of basic CIP services.
        /// </summary>
        /// <value>
        /// The resource token.
        /// </value>
        public ResourceToken Description
        {
            get { return GetInternalValue<ResourceToken>((int)ArrayOnlineParameterValuesToInt.Description); }
            set { SetInternalValue((int)ArrayOnlineParameterValuesToInt.Description, value); }
        }

        /// <summary>
        /// Gets or sets the unit of this parameter.
        /// </summary>
        /// <value>
        /// The resource token.
        /// </value>
        public ResourceToken Unit
        {
            get { return GetInternalValue<ResourceToken>((int)ArrayOnlineParameterValuesToInt.Unit); }
            set { SetInternalValue((int)ArrayOnlineParameterValuesToInt.Unit, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this parameter is editable.
        /// </summary>
        public bool IsEditable
        {
            get { return GetInternalValue<bool>((int)ArrayOnlineParameterValuesToInt.IsEditable); }
            set { SetInternalValue((int)ArrayOnlineParameterValuesToInt.IsEditable, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the value of this parameter is valid.
        /// </summary>
        public bool IsValid
        {
            get { return GetInternalValue<bool>((int)ArrayOnlineParameterValuesToInt.IsValid); }
            set { SetInternalValue((int)ArrayOnlineParameterValuesToInt.IsValid, value); }
        }

        /// <summary>
        /// Gets or sets the validation error.
        /// </summary>
        /// <value>
        /// The resource token.
        /// </value>
        public ResourceToken ValidationError
        {
            get { return GetInternalValue<ResourceToken>((int)ArrayOnlineParameterValuesToInt.ValidationError); }
            set { SetInternalValue((int)ArrayOnlineParameterValuesToInt.ValidationError, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this parameter is visible.
        /// </summary>
        public bool Visible
        {
            get { return GetInternalValue<bool>((int)ArrayOnlineParameterValuesToInt.Visible); }
            set { SetInternalValue((int)ArrayOnlineParameterValuesToInt.Visible, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this parameter is readable.
        /// </summary>
        public bool IsReadable
        {
            get { return GetInternalValue<bool>((int)ArrayOnlineParameterValuesToInt.IsReadable); }
            set { SetInternalValue((int)ArrayOnlineParameterValuesToInt.IsReadable, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this parameter is writeable.
        /// </summary>
        public bool IsWriteable
        {
            get { return GetInternalValue<bool>((int)ArrayOnlineParameterValuesToInt.IsWriteable); }
            set { SetInternalValue((int)ArrayOnlineParameterValuesToInt.IsWriteable, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this parameter is insecure.
        /// </summary>
        public bool IsInsecure
        {
            get { return GetInternalValue<bool>((int)ArrayOnlineParameterValuesToInt.IsInsecure); }
            set { SetInternalValue((int)ArrayOnlineParameterValuesToInt.IsInsecure, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this parameter is dynamic.
        /// </summary>
        public bool IsDynamic
        {
            get { return GetInternalValue<bool>((int)ArrayOnlineParameterValuesToInt.IsDynamic); }
            // IsDynamic is the only property here stored through SetValueByConstant instead of
            // SetInternalValue.
            set { SetValueByConstant((int)ArrayOnlineParameterValuesToInt.IsDynamic, value, true); }
        }

        /// <summary>
        /// Gets or sets the error information.
        /// </summary>
        public string ErrorInfo
        {
            get { return GetInternalValue<string>((int)ArrayOnlineParameterValuesToInt.ErrorInfo); }
            set { SetInternalValue((int)ArrayOnlineParameterValuesToInt.ErrorInfo, value); }
        }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        public CipArrayAttribute Value
        {
            // The getter reads the same slot that SetValue fills, so both routes see the same
            // object.
            get { return GetInternalValue<CipArrayAttribute>((int)ArrayOnlineParameterValuesToInt.Value); }
            set { SetInternalValue((int)ArrayOnlineParameterValuesToInt.Value, value); }
        }

        /// <summary>
        /// Gets or sets the default value.
        /// </summary>
        public CipArrayAttribute DefaultValue
        {
            get { return GetInternalValue<CipArrayAttribute>((int)ArrayOnlineParameterValuesToInt.DefaultValue); }
            set { SetInternalValue((int)ArrayOnlineParameterValuesToInt.DefaultValue, value); }
        }

        #region IDistinctValueProperties members

        /// <summary>
        /// Gets or sets the distinct values of the instance.
        /// </summary>
        /// <value>
        /// The distinct values.
        /// </value>
        public IEnumerable<DistinctValue<CipArrayAttribute>> DistinctValues
        {
            get
            {
                // The cast expects a ReadOnlyCollection in this slot, which the setter below
                // always stores. Anything else placed in slot 19 would not match this type.
                return GetInternalValue<ReadOnlyCollection<DistinctValue<CipArrayAttribute>>>((int)ArrayOnlineParameterValuesToInt.DistinctValues);
            }

            set
            {
                // ToList takes a snapshot, so later changes to the source sequence do not reach
                // the stored collection. A null argument throws ArgumentNullException here.
                var list = value.ToList();
                var readOnlyList = new ReadOnlyCollection<DistinctValue<CipArrayAttribute>>(list);
                SetInternalValue((int)ArrayOnlineParameterValuesToInt.DistinctValues, readOnlyList);
            }
        }

        #endregion

        #region TypeParameterBase methods implementations

        /// <summary>
        /// Handles the deserialization of the properties.
        /// </summary>
        /// <param name="propertyData">The property serialization data.</param>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            // This only forwards to the base, so no class-specific data is restored beyond what
            // the base handles.
            base.ApplyPropertyData(propertyData);
        }

        /// <summary>
        /// Handles the serialization of the properties.
        /// </summary>
        /// <param name="propertyData">The property serialization data.</param>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            // This only forwards to the base, so no class-specific data is written beyond what the
            // base collects.
            base.CollectPropertyData(propertyData);
        }

        #endregion
    }
}
