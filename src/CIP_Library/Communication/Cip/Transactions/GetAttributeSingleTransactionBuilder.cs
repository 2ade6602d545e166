using System;
using Fdt.Cip;
using Fdt.Communication.Cip;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes;

namespace Zallanex.CIPLibrary.Communication.Cip.Transactions
{
    /// <summary>
    /// Builds a Get_Attribute_Single request for Address and decodes the device reply into the
    /// attribute held here.
    /// </summary>
    public class GetAttributeSingleTransactionBuilder : TransactionBuilderBase
    {
        /// <summary>
        /// The attribute for which the request should be send.
        /// </summary>
        private CipAttribute _attribute;

        /// <summary>
        /// Initializes a new instance of the <see cref="GetAttributeSingleTransactionBuilder"/> class.
        /// </summary>
        public GetAttributeSingleTransactionBuilder()
        { }

        /// <summary>
        /// Initializes a new instance of the <see cref="GetAttributeSingleTransactionBuilder"/> class.
        /// </summary>
        /// <param name="objectAddress">The address of the attribute.<see cref="Address"/> </param>
        public GetAttributeSingleTransactionBuilder(ObjectAddress objectAddress)
        {
            // Address is dereferenced in CreateRequest, so it must be set before a request is
            // built.
            Address = objectAddress;
        }

        /// <summary>
        /// Gets the attribute.
        /// </summary>
        /// <value>
        /// The attribute <see cref="CipAttribute"/>.
        /// </value>
        public CipAttribute Attribute
        {
            get { return _attribute; }
        }

        /// <summary>
        /// Sets the attribute.
        /// </summary>
        /// <param name="attribute">The attribute.</param>
        public void SetAttribute(CipAttribute attribute)
        {
            _attribute = attribute;
        }

        /// <summary>
        /// Sets the attribute.
        /// </summary>
        /// <param name="cipObject">The cip object.</param>
        /// <param name="attributeId">The attribute identifier.</param>
        /// <param name="attributeType">Type of the attribute.</param>
        public void SetAttribute(CipObject cipObject, UInt16 attributeId, CipAttributeType attributeType)
        {
            // Replaces any attribute set earlier.
            _attribute = CreateCipAttribute(cipObject, attributeId, attributeType);
        }

        #region Class Overrides


        /// <summary>
        /// Maps the CIP transaction response from the device to a specific transaction (e.g. Read or Write).
        /// NOTE: The response is mapped to this dtm.
        /// </summary>
        /// <param name="response">The response of the device.</param>
        protected override void MapResponse(CipTransactionResponse response)
        {
            // The reply is decoded into the same attribute instance held here, so callers read the
            // device value through Attribute.
            Attribute.DecodeAttributeValue(response.TransactionData);
        }

        /// <summary>
        /// Checks the preconditions before creating the request. Error handling is done in the base class.
        /// </summary>
        protected override void CheckPreconditionBeforeCreatingRequest()
        {
            // Only when Address carries no attribute does CreateRequest read Attribute.Id, yet the
            // attribute is required in every case.
            CheckAttribute();
        }

        /// <summary>
        /// Checks the preconditions before mapping.
        /// </summary>
        protected override void CheckPreconditionBeforeMappingResponse()
        {
            // The reply is decoded into the attribute, so it must still be set when the reply
            // arrives.
            CheckAttribute();
        }

        /// <summary>
        /// Creates the communication request.
        /// </summary>
        /// <returns>
        /// A prepared communication request.
        /// </returns>
        protected override CipTransactionRequest CreateRequest()
        {
            // A new GUID per call gives each request a distinct transaction id. The request
            // carries an empty data block, since Get_Attribute_Single takes no request data.
            string transactionId = Guid.NewGuid().ToString();

            //use the attribute id if the address doesn't contain an attribute
            ObjectAddress address = Address;
            if (Address.OId.Attribute == null)
            {
                // A clone is changed so the builder's own Address keeps no attribute and can be
                // reused with another attribute.
                address = Address.Clone();
                // Ids 0 to 255 map unchanged; a larger id keeps only its low byte, e.g. 0x0105
                // becomes 0x05.
                address.OId.Attribute = (byte)(Attribute.Id);
            }

            //instantiate new request object
            var request =
                new CipTransactionRequest(transactionId,
                                          CipTransactionRequest.ServiceCodes.GetAttributeSingle,
                                          address) { TransactionData = new byte[0]};

            return request;
        }

        #endregion

        #region private methods


        /// <summary>
        /// Checks the attribute.
        /// </summary>
        /// <exception cref="System.Exception">The attribute is not set.</exception>
        private void CheckAttribute()
        {
            // Thrown from both precondition hooks, so the message does not tell which step failed.
            if (_attribute == null)
                throw new Exception(
                    "The attribute is not set.");
        }

        #endregion
    }
}
