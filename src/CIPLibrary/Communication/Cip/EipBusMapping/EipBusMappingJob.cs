using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Fdt;
using Fdt.Communication;

using MmSoftware.DtmManager.Parameter;
using Zallanex.CIPLibrary.Communication.Cip.ParameterMapping;

namespace Zallanex.CIPLibrary.Communication.Cip.EipBusMapping
{
    /// <summary>
    /// Runs at most two rounds of transactions: an optional preread round, then one round of normal
    /// read and write requests. MapTransactionResponses must be called between the rounds.
    /// </summary>
    public class EipBusMappingJob : BusMappingJobBase
    {
        internal EipBusMappingJob(ReadOnlyCollection<ParameterReadRequest> parameterReadRequests,
                                  ReadOnlyCollection<ParameterWriteRequest> parameterWriteRequests,
                                  IWorkingCopy workingCopy,
                                  IEnumerable<CipParameterMappingBase> parameterMappings)
            : base(parameterReadRequests, parameterWriteRequests, workingCopy)
        {
            _parameterMappings = parameterMappings;
            // The same collections are passed to every request creator and response mapper, so
            // whatever the preread round leaves in them reaches the normal round.
            _writeAndPrereadMapping = new Dictionary<string, IEnumerable<string>>();
            _attributesToPreread = new List<CipAttributeMapping>();
            _prereadAttributesValue = new Dictionary<CipAttributeMapping, byte[]>();
            _parametersCanNotBeWritten = new List<string>();

            _needMoreTransactions = true;
            _percentTransactionsCreation = 0;
            _prereadRequestsChecked = false;
            _processingPrereadRequests = false;
        }

        public override bool NeedMoreTransactions
        {
            get
            {
                return _needMoreTransactions;
            }
        }

        public override int PercentTransactionsCreation
        {
            get
            {
                return _percentTransactionsCreation;
            }
        }

        public override FdtList<TransactionRequest> CreateTransactionRequests()
        {
            // Asking for requests after the normal round has been returned is treated as an error.
            if (!_needMoreTransactions)
            {
                throw new FdtOperationFailedException("No more transactions are needed.");
            }

            var requests = new FdtList<TransactionRequest>();

            var eipRequestCreator = new EipRequestCreator(ReadRequests, WriteRequests, _parameterMappings, WorkingCopy,
                                                          _writeAndPrereadMapping, _attributesToPreread,
                                                          _prereadAttributesValue,
                                                          _parametersCanNotBeWritten);

            // Preread requests are built only on the first call. Later calls go straight to the
            // normal requests.
            if (PrereadRequestsNotChecked())
            {
                SetPrereadRequestsChecked();

                requests = eipRequestCreator.CreatePrereadRequests();
            }

            // An empty preread set falls through to the normal requests in the same call, so a job
            // with nothing to preread finishes in a single round.
            if (requests.Any())
            {
                _processingPrereadRequests = true;
                // 50 marks the preread round; the normal round is always the last and reports 100.
                _percentTransactionsCreation = 50;
            }
            else
            {
                _needMoreTransactions = false;
                _processingPrereadRequests = false;
                requests = eipRequestCreator.CreateNormalRequests();
                _percentTransactionsCreation = 100;
            }

            return requests;
        }

        public override void MapTransactionResponses(FdtList<TransactionResponse> results, FdtList<TransactionRequest> requests)
        {
            if (results == null)
            {
                throw new ArgumentNullException("results");
            }
            if (requests == null)
            {
                throw new ArgumentNullException("requests");
            }

            var eipResponseMapper = new EipResponseMapper(WriteRequests, _parameterMappings, WorkingCopy,
                                                          _writeAndPrereadMapping, _prereadAttributesValue,
                                                          _parametersCanNotBeWritten);
            eipResponseMapper.MapResponses(results, requests, _processingPrereadRequests);

            // This applies only after preread responses; after the normal round
            // _needMoreTransactions is already false. If there are no reads and every write was
            // marked as not writable, no normal round is run.
            if (_processingPrereadRequests)
            {
                _needMoreTransactions = IsMoreTransactionNeeded();
            }
        }

        private bool PrereadRequestsNotChecked()
        {
            return !_prereadRequestsChecked;
        }

        private void SetPrereadRequestsChecked()
        {
            _prereadRequestsChecked = true;
        }

        /// <summary>
        /// True if any read is requested or any write is absent from _parametersCanNotBeWritten.
        /// </summary>
        private bool IsMoreTransactionNeeded()
        {
            return ReadRequests.Any() ||
                   WriteRequests.Any(writeRequest => !_parametersCanNotBeWritten.Contains(writeRequest.ParameterId));
        }

        private readonly IEnumerable<CipParameterMappingBase> _parameterMappings;
        private readonly Dictionary<string, IEnumerable<string>> _writeAndPrereadMapping;
        private readonly List<CipAttributeMapping> _attributesToPreread;
        private readonly Dictionary<CipAttributeMapping, Byte[]> _prereadAttributesValue;
        private readonly List<string> _parametersCanNotBeWritten;

        private bool _needMoreTransactions;
        private int _percentTransactionsCreation;
        private bool _prereadRequestsChecked;
        private bool _processingPrereadRequests;
    }
}
