namespace Zallanex.CIPLibrary.Communication.Cip.EipBusMapping
{
    using Fdt.Frame.AuditTrail;

    /// <summary>
    /// Represents a Write Request with the data of a optional original Value.
    /// </summary>
    /// <see cref="ParameterRequest" />
    public class ParameterWriteRequest : ParameterRequest
    {
        /// <summary>
        /// Gets or sets the original value of the parameter before the start of a recently evaluated audit trail.
        /// </summary>
        /// <value>
        /// The parameter original value.
        /// </value>
        /// <remarks>
        /// Do not apply any scaling operation on the original value of the parameter. The scaling must be applied later during
        /// mapping of the original value.
        /// </remarks>
        public ParameterDescription ParameterOriginalValue { get; set; }
    }
}
