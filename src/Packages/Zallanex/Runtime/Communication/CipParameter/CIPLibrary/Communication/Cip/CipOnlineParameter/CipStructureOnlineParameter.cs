/*
 * Wraps a CipStructureAttribute as an online parameter of the DTM parameter framework. Every
 * property, from Label to DistinctValues, is read and written through the base class's
 * GetInternalValue and SetInternalValue, keyed by one of the private ushort indicator constants.
 * The class keeps no fields of its own, so all state lives in the base store. The current value
 * can be reached in three ways, GetValue, SetValue and Value, and all three share one key. The
 * serialization overrides only call the base and add nothing to what it collects or applies.
 */
namespace Zallanex.CIPLibrary.Communication.Cip.CipOnlineParameter
{
    using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes;
    using MmSoftware.DtmManager.Globalization;
    using MmSoftware.DtmManager.Parameter.Interfaces.Base;
    using MmSoftware.DtmManager.Parameter.Rules;
    using MmSoftware.DtmManager.Parameter.Serialization;
    using MmSoftware.DtmManager.Parameter.Types;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public class CipStructureOnlineParameter : TypeParameterBase, ICipStructureAttributeOnlineParameter
    {
        #region Private Constants

        /// <summary>
        /// These are the keys into the base value store, and each property owns one. They must stay
        /// distinct, or two properties would overwrite each other; the numbering has gaps (6, 12,
        /// 13, 15 to 17) that no property here uses.
        /// </summary>
        private const ushort IsEditableIndicator = 1;
        private const ushort IsReadableIndicator = 2;
        private const ushort IsWriteableIndicator = 3;
        private const ushort LabelIndicator = 4;
        private const ushort UnitIndicator = 5;
        private const ushort IsInsecureIndicator = 7;
        private const ushort IsDynamicIndicator = 8;
        private const ushort IsValidIndicator = 9;
        private const ushort ErrorInfoIndicator = 10;
        private const ushort ValidationErrorIndicator = 11;
        /// <summary>
        /// Shared by GetValue, SetValue and the Value property, so all three read and write the
        /// same stored object.
        /// </summary>
        private const ushort CurrentValueIndicator = 14;
        private const ushort DefaultValueIndicator = 18;
        private const ushort DistinctValuesIndicator = 19;
        private const ushort VisibleIndicator = 20;
        private const ushort DescriptionIndicator = 21;

        #endregion Private Constants

        #region Public Constructors

        /// <summary>
        /// The value source goes unchanged to the base constructor, and no property is given a
        /// value here.
        /// </summary>
        public CipStructureOnlineParameter(ValueSource valueSource)
            : base(valueSource)
        {
        }

        #endregion Public Constructors

        #region Public Methods

        public object GetValue()
        {
            // Reads the current value untyped, so it returns whatever was stored under the key,
            // including a value stored through the Value setter.
            return GetInternalValue<object>(CurrentValueIndicator);
        }

        public void SetValue(object value)
        {
            // This check also rejects null, because null is not a CipStructureAttribute, so
            // SetValue(null) throws ArgumentException. The Value setter below has no such check
            // and would store null.
            if (!(value is CipStructureAttribute))
            {
                throw new ArgumentException("Invalid value type for CipStructureOnlineParameter.");
            }

            SetInternalValue(CurrentValueIndicator, value);
        }

        #endregion Public Methods

        #region ICipStructureAttributeOnlineParameter

        #region Implementation of IBaseProperties
        public ResourceToken Label
        {
            get
            {
                return GetInternalValue<ResourceToken>(LabelIndicator);
            }
            set
            {
                this.SetInternalValue(LabelIndicator, value);
            }
        }

        public ResourceToken Description
        {
            get
            {
                return GetInternalValue<ResourceToken>(DescriptionIndicator);
            }
            set
            {
                this.SetInternalValue(DescriptionIndicator, value);
            }
        }

        public ResourceToken Unit
        {
            get
            {
                return GetInternalValue<ResourceToken>(UnitIndicator);
            }
            set
            {
                this.SetInternalValue(UnitIndicator, value);
            }
        }

        public bool IsEditable
        {
            get
            {
                return GetInternalValue<bool>(IsEditableIndicator);
            }
            set
            {
                this.SetInternalValue(IsEditableIndicator, value);
            }
        }

        public bool IsValid
        {
            get
            {
                return GetInternalValue<bool>(IsValidIndicator);
            }
            set
            {
                this.SetInternalValue(IsValidIndicator, value);
            }
        }

        public ResourceToken ValidationError
        {
            get
            {
                return GetInternalValue<ResourceToken>(ValidationErrorIndicator);
            }
            set
            {
                this.SetInternalValue(ValidationErrorIndicator, value);
            }
        }

        public bool Visible
        {
            get
            {
                return GetInternalValue<bool>(VisibleIndicator);
            }
            set
            {
                this.SetInternalValue(VisibleIndicator, value);
            }
        }
        #endregion Implementation of IBaseProperties

        #region Implementation of IValueProperties
        public bool IsReadable
        {
            get
            {
                return GetInternalValue<bool>(IsReadableIndicator);
            }
            set
            {
                this.SetInternalValue(IsReadableIndicator, value);
            }
        }

        public bool IsWriteable
        {
            get
            {
                return GetInternalValue<bool>(IsWriteableIndicator);
            }
            set
            {
                this.SetInternalValue(IsWriteableIndicator, value);
            }
        }

        public bool IsInsecure
        {
            get
            {
                return GetInternalValue<bool>(IsInsecureIndicator);
            }
            set
            {
                this.SetInternalValue(IsInsecureIndicator, value);
            }
        }

        public bool IsDynamic
        {
            get
            {
                return GetInternalValue<bool>(IsDynamicIndicator);
            }
            set
            {
                // Unlike every other setter here, this one calls SetValueByConstant with a third
                // argument of true instead of the plain SetInternalValue, so whatever that base
                // method adds applies only to IsDynamic.
                this.SetValueByConstant(IsDynamicIndicator, value, true);
            }
        }

        public string ErrorInfo
        {
            get
            {
                return GetInternalValue<string>(ErrorInfoIndicator);
            }
            set
            {
                this.SetInternalValue(ErrorInfoIndicator, value);
            }
        }

        public CipStructureAttribute Value
        {
            get
            {
                return GetInternalValue<CipStructureAttribute>(CurrentValueIndicator);
            }
            set
            {
                // There is no type or null check here, unlike SetValue, so null is stored under
                // the same key that GetValue reads.
                this.SetInternalValue(CurrentValueIndicator, value);
            }
        }

        public CipStructureAttribute DefaultValue
        {
            get
            {
                return GetInternalValue<CipStructureAttribute>(DefaultValueIndicator);
            }
            set
            {
                this.SetInternalValue(DefaultValueIndicator, value);
            }
        }
        #endregion Implementation of IValueProperties

        #region Implementation of IDistinctValueProperties
        public IEnumerable<DistinctValue<CipStructureAttribute>> DistinctValues
        {
            get
            {
                // Reads back the ReadOnlyCollection wrapper that the setter stores and returns it
                // as an IEnumerable.
                return GetInternalValue<ReadOnlyCollection<DistinctValue<CipStructureAttribute>>>(DistinctValuesIndicator);
            }
            set
            {
                // ToList copies the caller's sequence before wrapping it, so later changes to that
                // source do not show through, though the elements themselves are shared. A null
                // value makes ToList throw ArgumentNullException.
                var result = new ReadOnlyCollection<DistinctValue<CipStructureAttribute>>(value.ToList());
                SetInternalValue(DistinctValuesIndicator, result);
            }
        }
        #endregion Implementation of IDistinctValueProperties

        #endregion ICipStructureAttributeOnlineParameter

        #region Protected Methods

        /// <summary>
        /// Transfers the passed property data into the internal state.
        /// </summary>
        /// <param name="propertyData">{List{PropertyData}} property data</param>
        protected override void ApplyPropertyData(List<PropertyData> propertyData)
        {
            // Passes straight to the base, so this type applies no property data beyond what the
            // base handles.
            base.ApplyPropertyData(propertyData);
        }

        /// <summary>
        /// Collect parameter defining information.
        /// </summary>
        /// <param name="propertyData">{List{PropertyData}} receives the parameter defining information.</param>
        protected override void CollectPropertyData(List<PropertyData> propertyData)
        {
            // Passes straight to the base, so nothing beyond the base's own data is collected.
            base.CollectPropertyData(propertyData);
        }

        #endregion Protected Methods
    }
}
