// Stand-in for the outside DTM framework types (MmSoftware.DtmManager.*) that Zallanex.CIPLibrary calls:
// only the members its files use. Not the framework's code; written from the library's callers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MmSoftware.DtmManager.Globalization
{
    public class ResourceToken
    {
    }
}

namespace MmSoftware.DtmManager.Parameter.Rules
{
    public enum ValueSource
    {
        Unspecified
    }

    public class DistinctValue<T>
    {
    }
}

namespace MmSoftware.DtmManager.Parameter.Serialization
{
    public class PropertyData
    {
    }
}

namespace MmSoftware.DtmManager.Parameter.Interfaces.Base
{
    using MmSoftware.DtmManager.Globalization;

    public interface IValueProperties
    {
        object GetValue();

        void SetValue(object value);
    }

    public interface IOnlineProperties
    {
        ResourceToken Label { get; set; }

        ResourceToken Unit { get; set; }

        bool IsEditable { get; set; }

        bool IsReadable { get; set; }

        bool IsWriteable { get; set; }

        bool IsInsecure { get; set; }

        bool IsDynamic { get; set; }

        string ErrorInfo { get; set; }
    }
}

namespace MmSoftware.DtmManager.Parameter.Types
{
    using MmSoftware.DtmManager.Parameter.Rules;
    using MmSoftware.DtmManager.Parameter.Serialization;

    /// <summary>
    /// A parameter whose properties are kept by index.
    /// </summary>
    public abstract class TypeParameterBase
    {
        private readonly Dictionary<int, object> _values = new Dictionary<int, object>();

        protected TypeParameterBase(ValueSource valueSource)
        {
            ValueSource = valueSource;
        }

        public string Id { get; internal set; }

        public ValueSource ValueSource { get; private set; }

        protected T GetInternalValue<T>(int index)
        {
            object value;
            return _values.TryGetValue(index, out value) ? (T)value : default(T);
        }

        protected void SetInternalValue(int index, object value)
        {
            _values[index] = value;
        }

        /// <summary>
        /// Sets a property that the parameter's definition fixes; the stand-in keeps it like any other.
        /// </summary>
        protected void SetValueByConstant(int index, object value, bool isConstant)
        {
            SetInternalValue(index, value);
        }

        protected virtual void ApplyPropertyData(List<PropertyData> propertyData)
        {
        }

        protected virtual void CollectPropertyData(List<PropertyData> propertyData)
        {
        }
    }
}

namespace MmSoftware.DtmManager.Parameter.ParameterAccess
{
    using MmSoftware.DtmManager.Parameter.Types;

    public interface IParameterAccess
    {
        IEnumerable<TypeParameterBase> AllParameters { get; }

        /// <summary>
        /// The parameter with this id, or null.
        /// </summary>
        TypeParameterBase GetParameter(string id);
    }
}

namespace MmSoftware.DtmManager.Parameter
{
    using MmSoftware.DtmManager.Globalization;
    using MmSoftware.DtmManager.Parameter.Interfaces.Base;
    using MmSoftware.DtmManager.Parameter.ParameterAccess;
    using MmSoftware.DtmManager.Parameter.Rules;
    using MmSoftware.DtmManager.Parameter.Types;

    public interface IWorkingCopy
    {
        IParameterAccess ParameterAccess { get; }
    }

    /// <summary>
    /// The parameter types that an online parameter model may hold.
    /// </summary>
    public class OnlineTypeContext
    {
        private readonly List<Type> _parameterTypes = new List<Type>();

        protected void RegisterParameterType(Type parameterType)
        {
            _parameterTypes.Add(parameterType);
        }

        internal bool IsRegistered(Type parameterType)
        {
            return _parameterTypes.Contains(parameterType);
        }
    }

    /// <summary>
    /// Holds the online parameters of a device; serves them to a bus-mapping job as its working copy.
    /// </summary>
    public abstract class OnlineParameterModel : IParameterAccess, IWorkingCopy
    {
        private readonly OnlineTypeContext _context;
        private readonly ValueSource _valueSource;
        private readonly List<TypeParameterBase> _parameters = new List<TypeParameterBase>();

        protected OnlineParameterModel(OnlineTypeContext context, ValueSource valueSource)
        {
            _context = context;
            _valueSource = valueSource;
        }

        public IEnumerable<TypeParameterBase> AllParameters
        {
            get { return _parameters; }
        }

        public IParameterAccess ParameterAccess
        {
            get { return this; }
        }

        public TypeParameterBase GetParameter(string id)
        {
            return _parameters.FirstOrDefault(item => item.Id == id);
        }

        protected T AddParameter<T>(string id) where T : TypeParameterBase
        {
            if (!_context.IsRegistered(typeof(T)))
            {
                throw new ArgumentException(string.Format("The parameter type {0} is not registered.", typeof(T).Name));
            }

            var parameter = (T)Activator.CreateInstance(typeof(T), _valueSource);
            parameter.Id = id;
            _parameters.Add(parameter);
            return parameter;
        }

        protected void SetBaseProperties(IOnlineProperties parameter, ResourceToken label, ResourceToken unit,
            bool editable, bool readable, bool writable, bool insecure, bool isDynamic)
        {
            parameter.Label = label;
            parameter.Unit = unit;
            parameter.IsEditable = editable;
            parameter.IsReadable = readable;
            parameter.IsWriteable = writable;
            parameter.IsInsecure = insecure;
            parameter.IsDynamic = isDynamic;
        }
    }
}
