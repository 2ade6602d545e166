namespace Zallanex.CIPLibrary.Communication.Cip.EipBusMapping
{
    using System;
    using System.Collections.ObjectModel;

    using Fdt;
    using Fdt.Communication;
    using Fdt.Communication.Cip;
    using Fdt.Frame.AuditTrail;

    using MmSoftware.DtmManager.Parameter;

    /// <summary>
    /// The base class for Bus-Mapping jobs that are designed for EIP devices and its specific data types.
    /// This job implementation processes edited, distributed and online parameters of an device.
    /// </summary>
    public abstract class BusMappingJobBase
    {
        /// <summary>
        /// Specifies weather a new transaction request can be created or not.
        /// </summary>
        public abstract bool NeedMoreTransactions { get; }

        /// <summary>
        /// Represents the process of transactions request creation in percent.
        /// </summary>
        public abstract int PercentTransactionsCreation { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BusMappingJobBase" /> class.
        /// </summary>
        /// <param name="parameterReadRequests">The parameter read requests.</param>
        /// <param name="parameterWriteRequests">The parameter write requests.</param>
        /// <param name="workingCopy">The parameter working copy.</param>
        /// <exception cref="ArgumentNullException">Thrown if one of these parameters is null.</exception>
        protected BusMappingJobBase(
            ReadOnlyCollection<ParameterReadRequest> parameterReadRequests,
            ReadOnlyCollection<ParameterWriteRequest> parameterWriteRequests,
            IWorkingCopy workingCopy)
        {
            // All three arguments are required. The checks run in argument order, so when several
            // are null the exception names the first one.
            if (parameterReadRequests == null)
            {
                throw new ArgumentNullException("parameterReadRequests");
            }

            if (parameterWriteRequests == null)
            {
                throw new ArgumentNullException("parameterWriteRequests");
            }

            if (workingCopy == null)
            {
                throw new ArgumentNullException("workingCopy");
            }

            // The collections are kept by reference, not copied. A ReadOnlyCollection wraps its
            // list, so later changes to that underlying list are visible to the job through
            // ReadRequests and WriteRequests.
            this.ReadRequests = parameterReadRequests;
            this.WriteRequests = parameterWriteRequests;
            // WorkingCopy is set only here, because the setter is private. Derived jobs can
            // therefore rely on it being non-null for the object's whole lifetime.
            this.WorkingCopy = workingCopy;
        }

        /// <summary>
        /// Gets a read only collection of parameter read requests.
        /// </summary>
        /// <value>
        /// The read requests.
        /// </value>
        protected ReadOnlyCollection<ParameterReadRequest> ReadRequests { get; private set; }

        /// <summary>
        /// Gets a read only collection of parameter write requests.
        /// </summary>
        /// <value>
        /// The write requests.
        /// </value>
        protected ReadOnlyCollection<ParameterWriteRequest> WriteRequests { get; private set; }

        /// <summary>
        /// Gets the parameter working copy.
        /// </summary>
        /// <value>
        /// The working copy.
        /// </value>
        protected IWorkingCopy WorkingCopy { get; private set; }

        /// <summary>
        /// Implementations have to create transaction requests step by step.
        /// Successive step by step transaction processing is performed until all parameter requests are processed.
        /// </summary>
        /// <returns>
        /// A valid transaction request or null.
        /// </returns>
        public abstract FdtList<TransactionRequest> CreateTransactionRequests();

        /// <summary>
        /// The processed results may be mapped after full execution of all transaction requests.
        /// </summary>
        /// <param name="results">The mapping results.</param>
        /// <param name="requests">The requests responsible for the creation of the mapping results.</param>
        public abstract void MapTransactionResponses(FdtList<TransactionResponse> results, FdtList<TransactionRequest> requests);
    }
}
