namespace Zallanex.CIPLibrary.Communication.Cip.Transactions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using CipModeling.CipAttributeTypes;

    using Fdt.Cip;
    using Fdt.Communication.Cip;

    /// <summary>
    /// The builder transforms structural information handed over via the BuildStructureOfRequest to transaction requests and responses.
    /// </summary>
    public class SetAttributesAllTransactionBuilder : TransactionBuilderBase
    {
        /// <summary>
        /// The attribute list
        /// </summary>
        private readonly List<CipAttribute> _attributeList;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetAttributesAllTransactionBuilder"/> class.
        /// </summary>
        public SetAttributesAllTransactionBuilder()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetAttributesAllTransactionBuilder"/> class.
        /// </summary>
        /// <param name="objectAddress">The object address.</param>
        /// <param name="structureOfRequest">The structure of request.</param>
        public SetAttributesAllTransactionBuilder(ObjectAddress objectAddress, IEnumerable<CipAttribute> structureOfRequest)
        {
            Address = objectAddress;
            // ToList copies the sequence, so later changes to the caller's collection do not alter
            // the request. A null structureOfRequest throws ArgumentNullException here.
            _attributeList = structureOfRequest.ToList();
        }

        /// <summary>
        /// Gets the attribute list.
        /// </summary>
        public List<CipAttribute> AttributeList
        {
            // After the parameterless constructor this returns null, because that constructor
            // never assigns the list.
            get { return _attributeList; }
        }

        /// <summary>
        /// Because of the strong dependency of the ValueProperty design to UI applications, these properties are usually not
        /// available on DTM Tools (e.g. the field console) and generic UI types are not known.
        /// Therefore before communicating the communication request is required to be serialised (as few information as
        /// possible).
        /// </summary>
        protected override void CheckPreconditionBeforeCreatingRequest()
        {
            // This throws when the list is null or empty. The null case covers a builder made with
            // the parameterless constructor.
            CheckStructureOfRequest();
        }

        /// <summary>
        /// If executed on the DTM Tool side, the communication response is required to be deserialized.
        /// Before mapping on the ValueProperties instances, they must be de-serialized.
        /// </summary>
        protected override void CheckPreconditionBeforeMappingResponse()
        {
        }

        /// <summary>
        /// Creates the request transaction that is executed by the Communication Service.
        /// </summary>
        /// <returns>
        /// The prepared communication transaction request.
        /// </returns>
        protected override CipTransactionRequest CreateRequest()
        {
            string transactionId = Guid.NewGuid().ToString();

            // MapResponse ignores the response, so nothing is read back for SetAttributesAll.
            var request = new CipTransactionRequest(transactionId, CipTransactionRequest.ServiceCodes.SetAttributesAll, Address);
            request.TransactionData = CreateTransactionData();

            return request;
        }

        /// <summary>
        /// Maps the response data to DTMParameter.
        /// </summary>
        /// <param name="response">The response.</param>
        protected override void MapResponse(CipTransactionResponse response)
        {
            // NOP
        }

        /// <summary>
        /// Checks the structure of request.
        /// </summary>
        /// <exception cref="Exception">The structure of request is not set.</exception>
        private void CheckStructureOfRequest()
        {
            if ((_attributeList == null) || (!_attributeList.Any()))
            {
                throw new Exception("The structure of request is not set.");
            }
        }

        /// <summary>
        /// Creates the transaction data.
        /// </summary>
        /// <returns>The created transaction data as byte array.</returns>
        private byte[] CreateTransactionData()
        {
            List<byte> results = new List<byte>();

            foreach (CipAttribute attribute in _attributeList)
            {
                // Values are concatenated in list order with no ids or count. The list order alone
                // decides the byte layout, and duplicate attributes are sent twice.
                results.AddRange(attribute.EncodeAttributeValue());
            }

            return results.ToArray();
        }
    }
}
