/*
 * Builds a Get_Attributes_All request with empty data for an object address, and decodes the reply
 * by feeding its bytes in order to a supplied list of attribute models. The constructors each set
 * only one part. The address constructor leaves the structure null, which the mapping precondition
 * rejects. The structure constructor sets no address, so a single builder covers the step its
 * constructor prepared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fdt.Cip;
using Fdt.Communication.Cip;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes;
using static Fdt.Communication.Cip.CipTransactionRequest.ServiceCodes;

namespace Zallanex.CIPLibrary.Communication.Cip.Transactions
{
    /// <summary>
    /// Builder for Get_Attributes_All request.
    /// 
    /// After the conversion is complete, all read parameter objects should replace their structure of Get_Attributes_All with 
    /// the input structure to the parameter converter and distribute the converted value to the corresponding parameter objects.
    /// </summary>
    public class GetAttributesAllTransactionBuilder : TransactionBuilderBase
    {
        private readonly List<CipAttribute> _attributeList;

        public GetAttributesAllTransactionBuilder(ObjectAddress objectAddress)
        {
            Address = objectAddress;
        }

        public GetAttributesAllTransactionBuilder(IEnumerable<CipAttribute> structureOfResponse)
        {
            _attributeList = structureOfResponse.ToList();
        }

        public List<CipAttribute> AttributeList => _attributeList;

        /// <summary>
        /// Nothing is checked before the request is created, because the request carries no data
        /// and uses only Address.
        /// </summary>
        protected override void CheckPreconditionBeforeCreatingRequest()
        {

        }

        protected override void CheckPreconditionBeforeMappingResponse()
        {
            CheckStructureOfResponse();
        }

        protected override CipTransactionRequest CreateRequest()
        {
            var transactionId = Guid.NewGuid().ToString();
            return new CipTransactionRequest(transactionId, GetAttributesAll, Address)
            {
                TransactionData = new byte[] { }
            };
        }

        protected override void MapResponse(CipTransactionResponse response)
        {
            var binaryData = response.TransactionData;
            var decodeAttributeIndex = 0;
            // Attributes are decoded in list order, each starting where the previous one stopped.
            // If the reply ends early, the loop breaks and the remaining attributes keep their
            // earlier values.
            foreach (var attribute in _attributeList)
            {
                if (decodeAttributeIndex >= binaryData.Length)
                {
                    break;
                }

                // Passes all remaining bytes. For example, with a 10-byte reply and the index at
                // 4, the next attribute gets 6 bytes and reports how many it used.
                var attributeData = binaryData.ToList().GetRange(decodeAttributeIndex, binaryData.Length - decodeAttributeIndex).ToArray();

                int consumedByteCount;
                attribute.DecodeAttributeValue(attributeData, out consumedByteCount);
                decodeAttributeIndex += consumedByteCount;
            }
        }

        private void CheckStructureOfResponse()
        {
            // The message refers to the structure given to the second constructor; an instance
            // built from an address always fails here.
            if (_attributeList == null || !_attributeList.Any())
            {
                throw new Exception("The structure of response is not set.");
            }
        }
    }
}
