/*
 * Delegate shape for turning a typed value into its raw bytes.
 */
namespace Zallanex.CIPLibrary.Communication.Cip.ParameterMapping
{
    public delegate byte[] ConvertFromTargetType<TOriginalType>(TOriginalType value);
}
