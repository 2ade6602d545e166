namespace Zallanex.CIPLibrary.Communication.Cip.Transactions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using CipModeling.CipAttributeTypes;

    using Fdt.Cip;
    using Fdt.Communication.Cip;

    using Util;

    /// <summary>
    /// The builder transforms structural information handed over via the BuildAttributeList to transaction requests and responses.
    /// </summary>
    public class SetAttributeListTransactionBuilder : TransactionBuilderBase
    {
        /// <summary>
        /// The attribute list
        /// </summary>
        private readonly List<CipAttribute> _attributeList;

        /// <summary>
        /// Initializes a new instance of the <see cref="SetAttributeListTransactionBuilder"/> class.
        /// </summary>
        public SetAttributeListTransactionBuilder()
        {
            // The list is created once and never replaced. AttributeList hands out this same
            // instance, so callers can add to it directly.
            _attributeList = new List<CipAttribute>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SetAttributeListTransactionBuilder"/> class.
        /// </summary>
        /// <param name="objectAddress">The object address.</param>
        public SetAttributeListTransactionBuilder(ObjectAddress objectAddress)
            : this()
        {
            // Chaining to this() guarantees the list exists before Address is assigned.
            Address = objectAddress;
        }

        /// <summary>
        /// Gets the attribute list.
        /// </summary>
        public List<CipAttribute> AttributeList
        {
            get { return _attributeList; }
        }

        /// <summary>
        /// Adds the attribute.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        public void AddAttribute(CipAttribute attribute)
        {
            AttributeList.Add(attribute);
        }

        /// <summary>
        /// Adds the attribute range.
        /// </summary>
        /// <param name="attributes">The attributes.</param>
        public void AddAttributeRange(IEnumerable<CipAttribute> attributes)
        {
            AttributeList.AddRange(attributes);
        }

        /// <summary>
        /// Because of the strong dependency of the ValueProperty design to UI applications, these properties are usually not
        /// available on DTM Tools (e.g. the field console) and generic UI types are not known.
        /// Therefore before communicating the communication request is required to be serialised (as few information as
        /// possible).
        /// </summary>
        protected override void CheckPreconditionBeforeCreatingRequest()
        {
            // An empty list throws here, before any request bytes are built.
            CheckAttributeList();
        }

        /// <summary>
        /// If executed on the DTM Tool side, the communication response is required to be deserialized.
        /// Before mapping on the ValueProperties instances, they must be de-serialized.
        /// </summary>
        protected override void CheckPreconditionBeforeMappingResponse()
        {
            CheckAttributeList();
        }

        /// <summary>
        /// Creates the request transaction that is executed by the Communication Service.
        /// </summary>
        /// <returns>
        /// The prepared communication transaction request.
        /// </returns>
        protected override CipTransactionRequest CreateRequest()
        {
            // A fresh GUID per call gives every request its own transaction id, even when the same
            // builder creates several.
            string transactionId = Guid.NewGuid().ToString();

            var request = new CipTransactionRequest(transactionId, CipTransactionRequest.ServiceCodes.SetAttributeList, Address);
            request.TransactionData = CreateTransactionData();

            return request;
        }

        /// <summary>
        /// Maps the response data to DTMParameter.
        /// Creates an instance of the corresponding CipAttribute according to the response's transaction data.
        /// </summary>
        /// <param name="response">The response.</param>
        protected override void MapResponse(CipTransactionResponse response)
        {
            var responseData = response.TransactionData;

            // Position 2 skips the leading 16-bit field of the response. Each entry after it is a
            // 2-byte id, a 2-byte status and, only on success, the value bytes.
            int responseTransactionPos = 2;

            while (responseTransactionPos < responseData.Length)
            {
                var attributeId = BitOperations.ToUInt16(responseData, responseTransactionPos);
                responseTransactionPos += 2;

                var status = BitOperations.ToUInt16(responseData, responseTransactionPos);
                responseTransactionPos += 2;

                // A failed entry carries no value here, so the position moves only past its 4
                // header bytes.
                if (CipTypeComparer.IsAttributeStatusSuccess(status))
                {
                    // First throws InvalidOperationException if the response names an id that is
                    // not in the list. If the list holds duplicate ids, only the first match is
                    // updated.
                    var attr = _attributeList.First(item => item.Id == attributeId);
                    // The remaining bytes are copied so the decoder can read from offset 0. For
                    // example, with 20 response bytes and position 8, the buffer holds 12 bytes.
                    var buffer = responseData.ToList().GetRange(responseTransactionPos, responseData.Length - responseTransactionPos).ToArray();
                    int consumedByteCount;
                    attr.DecodeAttributeValue(buffer, out consumedByteCount);
                    // Advancing by consumedByteCount relies on each decoder reporting its exact
                    // encoded length. Otherwise the next id and status would be read from the
                    // wrong offset.
                    responseTransactionPos += consumedByteCount;
                }
            }
        }

        /// <summary>
        /// Checks the attribute list.
        /// </summary>
        /// <exception cref="Exception">The attribute list is not set.</exception>
        private void CheckAttributeList()
        {
            // The same check guards both request creation and response mapping.
            if (_attributeList == null || !_attributeList.Any())
            {
                throw new Exception("The attribute list is not set.");
            }
        }

        /// <summary>
        /// Creates the transaction data.
        /// </summary>
        /// <returns>The created transaction data as byte array.</returns>
        private byte[] CreateTransactionData()
        {
            // HINT (which is also missing in the CIP Spec Vol1. p.357): The device may refuse the SetAttributeList service to an attribute
            // which was not included in the GetAttributeList response previously. Therefore, create a distinct list of IDs
            List<ushort> distinctIdList = new HashSet<ushort>(_attributeList.Select(item => item.Id)).ToList();
            // Sorting gives ascending id order regardless of insertion order. For example, ids
            // added as 5, 3, 5 are sent as 3, 5.
            distinctIdList.Sort();

            List<byte> results = new List<byte>();

            // The count prefix is the number of distinct ids, not of list entries. With ids 5, 3,
            // 5 it is 2.
            byte[] buffer = BitOperations.FromUInt16((ushort)distinctIdList.Count());
            results.AddRange(buffer);

            // Each entry is written as the 2-byte id immediately followed by that attribute's
            // encoded value, with no separator or length field between them.
            foreach (ushort attributeId in distinctIdList)
            {
                buffer = BitOperations.FromUInt16(attributeId);
                results.AddRange(buffer);

                // Here we need to keep uncertainty in mind that few attribute value declarations might exist with different data. Take the very first one.
                byte[] attributeValueAsBytes = _attributeList.First(item => item.Id == attributeId).EncodeAttributeValue();
                results.AddRange(attributeValueAsBytes);
            }

            return results.ToArray();
        }
    }
}
