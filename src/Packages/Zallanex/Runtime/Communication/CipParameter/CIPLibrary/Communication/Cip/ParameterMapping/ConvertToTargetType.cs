/*
 * Delegate shape for turning raw bytes back into a typed value.
 */
namespace Zallanex.CIPLibrary.Communication.Cip.ParameterMapping
{
    public delegate TTargetType ConvertToTargetType<TTargetType>(byte[] rawData);
}
