namespace Zallanex.CIPLibrary.Communication.Cip.EipBusMapping
{
    /// <summary>
    /// Represents a Read Request with no additional information.
    /// </summary>
    /// <see cref="ParameterRequest" />
    public class ParameterReadRequest : ParameterRequest
    {
    }
}
