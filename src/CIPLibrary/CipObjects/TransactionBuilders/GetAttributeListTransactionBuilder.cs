/*
 * Builds a Get_Attribute_List request for one object address from a collected list of attribute
 * models, and writes the reply back into those same models. The request body is a 2-byte count
 * followed by the sorted, de-duplicated attribute ids. The reply is walked as id, status and, for
 * successful entries, the value. Each value is decoded by the matching model, which reports how
 * many bytes it consumed. Both precondition overrides reject an empty list, so building a request
 * or mapping a reply needs at least one added attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Fdt.Cip;
using Fdt.Communication.Cip;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes;
using Zallanex.CIPLibrary.Communication.Cip.Util;
using static Fdt.Communication.Cip.CipTransactionRequest.ServiceCodes;

namespace Zallanex.CIPLibrary.Communication.Cip.Transactions
{
    /// <summary>
    /// Builder for Get_Attribute_List request.
    /// 
    /// After the conversion is complete, all read parameter objects should distribute the converted value to the corresponding parameter object properties.
    /// </summary>
    public class GetAttributeListTransactionBuilder : TransactionBuilderBase
    {
        private readonly List<CipAttribute> _attributeList;

        public GetAttributeListTransactionBuilder()
        {
            _attributeList = new List<CipAttribute>();
        }

        public GetAttributeListTransactionBuilder(ObjectAddress objectAddress) : this()
        {
            Address = objectAddress;
        }

        public List<CipAttribute> AttributeList => _attributeList;

        public void AddAttribute(CipAttribute attribute)
        {
            AttributeList.Add(attribute);
        }

        public void AddAttribute(CipObject cipObject, ushort attributeId, CipAttributeType attributeType)
        {
            var attribute = CreateCipAttribute(cipObject, attributeId, attributeType);
            AttributeList.Add(attribute);
        }

        public void AddAttributeRange(IEnumerable<CipAttribute> attributes)
        {
            AttributeList.AddRange(attributes);
        }

        protected override void CheckPreconditionBeforeCreatingRequest()
        {
            CheckAttributeList();
        }

        protected override void CheckPreconditionBeforeMappingResponse()
        {
            CheckAttributeList();
        }

        protected override CipTransactionRequest CreateRequest()
        {
            // Each request gets a freshly generated GUID string as its transaction id.
            var transactionId = Guid.NewGuid().ToString();
            return new CipTransactionRequest(transactionId, GetAttributeList, Address)
            {
                TransactionData = CreateTransactionData()
            };
        }

        protected override void MapResponse(CipTransactionResponse response)
        {
            var binaryData = response.TransactionData;

            // Attribute list count
            var decodeAttributeIndex = 2;
            // Decoding starts after the 2-byte count, which is never read. The loop runs until the
            // buffer ends, so the count in the reply is not checked against the entries found.
            while (decodeAttributeIndex < binaryData.Length)
            {
                // Attribute Id
                var attributeId = BitOperations.ToUInt16(binaryData, decodeAttributeIndex);
                decodeAttributeIndex += 2;

                // Attribute status
                var status = BitOperations.ToUInt16(binaryData, decodeAttributeIndex);
                decodeAttributeIndex += 2;

                // A failed entry carries only an id and a status, so the index moves straight on
                // to the next id. A successful id that is not in the list makes First throw
                // InvalidOperationException. When several models share an id, only the first one
                // is updated.
                if (CipTypeComparer.IsAttributeStatusSuccess(status))
                {
                    var attribute = _attributeList.First(item => item.Id == attributeId);

                    // The decoder gets every byte from the current index to the end, and the index
                    // advances by what it reports. For example, at index 6 of a 12-byte reply it
                    // receives 6 bytes; a SINT value consumes 1, moving the index to 7.
                    var attributeData = binaryData.ToList().GetRange(decodeAttributeIndex, binaryData.Length - decodeAttributeIndex).ToArray();

                    int consumedByteCount;
                    attribute.DecodeAttributeValue(attributeData, out consumedByteCount);
                    decodeAttributeIndex += consumedByteCount;
                }
            }
        }

        private void CheckAttributeList()
        {
            // The null test never fires, because the field is readonly and set by both
            // constructors; in practice only an empty list throws.
            if (_attributeList == null || !_attributeList.Any())
            {
                throw new Exception("The attribute list is not set.");
            }
        }

        /// <summary>
        /// Count: UINT      // Number of the attributes that part of this request.
        /// 
        /// Attribute ID: UINT      // n attribute Ids follow the attribute count, each of 2 bytes. 
        /// </summary>
        private byte[] CreateTransactionData()
        {
            // Remove duplicate attribute Id
            var attributeIds = new HashSet<ushort>(_attributeList.Select(attribute => attribute.Id)).ToList();
            // Sorting gives ascending ids whatever the add order. For example, attributes added
            // with ids 5, 1, 5 produce a count of 2 followed by ids 1 and 5.
            attributeIds.Sort();

            var data = new List<byte>();

            // Attribute list count
            var listCount = BitOperations.FromUInt16((ushort)attributeIds.Count());
            data.AddRange(listCount);

            // Attribute Id
            foreach (var attributeId in attributeIds)
            {
                var encodedData = BitOperations.FromUInt16(attributeId);
                data.AddRange(encodedData);
            }

            return data.ToArray();
        }

    }
}
