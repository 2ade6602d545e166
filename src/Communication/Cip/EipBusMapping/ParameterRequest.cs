namespace Zallanex.CIPLibrary.Communication.Cip.EipBusMapping
{
    /// <summary>
    /// Base Parameter Request type.
    /// </summary>
    public abstract class ParameterRequest
    {
        /// <summary>
        /// Gets or sets the parameter identifier.
        /// </summary>
        /// <value>
        /// The parameter identifier.
        /// </value>
        public string ParameterId { get; set; }
    }
}
