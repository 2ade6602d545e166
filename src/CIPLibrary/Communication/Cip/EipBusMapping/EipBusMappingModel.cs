/*
 * Base for bus mapping models that hold a list of CIP parameter mappings. It passes that list,
 * with the read and write requests and the working copy, into each EipBusMappingJob it creates.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using MmSoftware.DtmManager.Parameter;
using Zallanex.CIPLibrary.Communication.Cip.ParameterMapping;

namespace Zallanex.CIPLibrary.Communication.Cip.EipBusMapping
{
    public abstract class EipBusMappingModel : BusMappingModelBase
    {
        protected EipBusMappingModel()
        {
            // Created once here, and the private setter keeps this list instance fixed, so derived
            // classes add their mappings to it rather than replacing it.
            ParameterMappings = new List<CipParameterMappingBase>();
        }

        protected List<CipParameterMappingBase> ParameterMappings { get; private set; }

        public override BusMappingJobBase CreateBusMappingJob(ReadOnlyCollection<ParameterReadRequest> parameterReadRequests, ReadOnlyCollection<ParameterWriteRequest> parameterWriteRequests, IWorkingCopy workingCopy)
        {
            return new EipBusMappingJob(parameterReadRequests, parameterWriteRequests, workingCopy, ParameterMappings);
        }
    }
}
