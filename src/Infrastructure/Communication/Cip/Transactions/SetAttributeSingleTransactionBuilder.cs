/*
 * Builds a Set Attribute Single request that writes one attribute's encoded value to an object
 * address. The address comes from the constructor or the Address property, and the attribute comes
 * from SetAttribute. Callers then use the base CreateTransactionRequest, which checks the address,
 * then the attribute, and then builds the request. Response mapping adds nothing beyond the base
 * class's error checks.
 */
using System;
using Fdt.Cip;
using Fdt.Communication.Cip;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes;

namespace Zallanex.CIPLibrary.Communication.Cip.Transactions
{
    public class SetAttributeSingleTransactionBuilder : TransactionBuilderBase
    {
        private CipAttribute _attribute;

        public SetAttributeSingleTransactionBuilder()
        {
        }

        public SetAttributeSingleTransactionBuilder(ObjectAddress objectAddress)
        {
            Address = objectAddress;
        }


        public CipAttribute Attribute
        {
            get { return _attribute; }
        }


        public void SetAttribute(CipAttribute attribute)
        {
            _attribute = attribute;
        }


        protected override void CheckPreconditionBeforeCreatingRequest()
        {
            CheckAttribute();
        }

        protected override void CheckPreconditionBeforeMappingResponse()
        {
        }

        protected override CipTransactionRequest CreateRequest()
        {
            var uniqueId = Guid.NewGuid();
            var serviceCode = CipTransactionRequest.ServiceCodes.SetAttributeSingle;
            var objectAddress = Address;
            // If the address has no attribute number yet, a clone gets the attribute's Id so the
            // shared Address stays unchanged. The Id is cast to a byte, so an Id of 0x0103 becomes
            // 3.
            if (Address.OId.Attribute == null)
            {
                objectAddress = Address.Clone();
                objectAddress.OId.Attribute = (byte) Attribute.Id;
            }

            // Each request gets a new GUID string as its id, and its payload is the attribute's
            // value encoding alone.
            return new CipTransactionRequest(uniqueId.ToString(), serviceCode, objectAddress)
            {
                TransactionData = Attribute.EncodeAttributeValue()
            };
        }

        /// <summary>
        /// A successful set returns nothing to store. Error responses have already thrown in the
        /// base class before this runs.
        /// </summary>
        protected override void MapResponse(CipTransactionResponse response)
        {
        }


        /// <summary>
        /// Runs after the base address check, so a missing address is reported before a missing
        /// attribute.
        /// </summary>
        private void CheckAttribute()
        {
            if (_attribute == null)
            {
                throw new Exception("The attribute is not set.");
            }
        }
    }
}
