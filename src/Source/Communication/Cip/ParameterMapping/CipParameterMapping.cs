/*
 * Maps a parameter to raw bytes through two delegates supplied by the caller, one from bytes to T
 * and one from T to bytes. Reading fetches the parameter's value, converts it to T with
 * Convert.ChangeType and encodes it. Writing decodes the bytes, stores the result, and clears the
 * error state that SetErrorInfo in the base class sets.
 */
using System;
using System.Globalization;
using Fdt;
using MmSoftware.DtmManager.Parameter.ParameterAccess;
using MmSoftware.DtmManager.Parameter.Interfaces.Base;

namespace Zallanex.CIPLibrary.Communication.Cip.ParameterMapping
{
    public class CipParameterMapping<T> : CipParameterMappingBase
    {
        public CipParameterMapping(string parameterId, ConvertToTargetType<T> convertToTargetType, ConvertFromTargetType<T> convertFromTargetType)
            : base(parameterId)
        {
            InitializeConverter(convertToTargetType, convertFromTargetType);
        }

        public override Byte[] GetValue(IParameterAccess parameterAccess)
        {
            if (parameterAccess == null)
            {
                throw new ArgumentNullException("parameterAccess");
            }

            // A parameter that does not expose value properties counts as missing and makes the
            // read fail.
            var parameter = parameterAccess.GetParameter(ParameterId) as IValueProperties;

            if (parameter == null)
            {
                var errorMessage = string.Format(CultureInfo.InvariantCulture, "Couldn't get the value of parameter {0}.", ParameterId);
                throw new FdtOperationFailedException(errorMessage);
            }

            var result = parameter.GetValue();

            // ChangeType bridges the stored type and T; for example, a stored int 5 with T as
            // ushort becomes (ushort)5. It throws when the value cannot be converted to T.
            var convertedResult = (T)Convert.ChangeType(result, typeof(T));

            return _convertFromTargetType(convertedResult);
        }

        public override void SetValue(byte[] rawData, IParameterAccess parameterAccess)
        {
            if (parameterAccess == null)
            {
                throw new ArgumentNullException("parameterAccess");
            }

            var parameter = parameterAccess.GetParameter(ParameterId) as IValueProperties;

            // A missing parameter is skipped without an error here, unlike in GetValue.
            if (parameter != null)
            {
                var convertedValue = _convertToTargetType(rawData);
                parameter.SetValue(convertedValue);
            }

            // The parameter is looked up again under the online interface, so its error state is
            // cleared even when no value was set.
            var onlineParameter = parameterAccess.GetParameter(ParameterId) as IOnlineProperties;

            if (onlineParameter != null)
            {
                onlineParameter.IsInsecure = false;
                onlineParameter.ErrorInfo = null;
            }
        }

        private void InitializeConverter(ConvertToTargetType<T> convertToTargetType, ConvertFromTargetType<T> convertFromTargetType)
        {
            // Checking both delegates here lets GetValue and SetValue call them without further
            // null checks.
            if (convertToTargetType == null)
            {
                throw new ArgumentNullException("convertToTargetType");
            }

            if (convertFromTargetType == null)
            {
                throw new ArgumentNullException("convertFromTargetType");
            }

            _convertToTargetType = convertToTargetType;
            _convertFromTargetType = convertFromTargetType;
        }

        private ConvertToTargetType<T> _convertToTargetType;
        private ConvertFromTargetType<T> _convertFromTargetType;
    }
}
