using System.Collections.ObjectModel;
using MmSoftware.DtmManager.Parameter;

namespace Zallanex.CIPLibrary.Communication.Cip.EipBusMapping
{
    public abstract class BusMappingModelBase
    {
        /// <summary>
        /// Setups the bus mapping by mapping all devices explicit attach objects and preps them for later mapping into BusMappingJob.
        /// </summary>
        public abstract void SetupBusMapping();

        /// <summary>
        /// Builds a job from the given parameter read and write requests against a working copy.
        /// </summary>
        public abstract BusMappingJobBase CreateBusMappingJob(
            ReadOnlyCollection<ParameterReadRequest> parameterReadRequests,
            ReadOnlyCollection<ParameterWriteRequest> parameterWriteRequests, IWorkingCopy workingCopy);
    }
}
