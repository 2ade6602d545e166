/*
 * Template for building one CIP transaction. CreateTransactionRequest checks Address, then the
 * subclass's preconditions, and only then asks the subclass for the request.
 * MapTransactionResponse rejects error responses first, then runs the subclass's checks and
 * mapping, so subclasses only ever map successful responses. The static CreateCipAttribute builds
 * a new, empty attribute that matches a model object's attribute definition.
 */
using System;
using System.Linq;
using Fdt.Cip;
using Fdt.Communication.Cip;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes;

namespace Zallanex.CIPLibrary.Communication.Cip.Transactions
{
    public abstract class TransactionBuilderBase
    {
        public ObjectAddress Address { get; set; }


        public CipTransactionRequest CreateTransactionRequest()
        {
            CheckAddress();

            CheckPreconditionBeforeCreatingRequest();

            return CreateRequest();
        }

        public void MapTransactionResponse(CipTransactionResponse response)
        {
            CheckResponseError(response);

            CheckPreconditionBeforeMappingResponse();

            MapResponse(response);
        }


        /// <summary>
        /// Looks the id up in the class or the instance attribute list, depending on attributeType.
        /// First throws if no attribute has that id. Only the definition is transferred; the
        /// returned attribute carries no value from the model.
        /// </summary>
        public static CipAttribute CreateCipAttribute(CipObject cipObject, ushort attributeId, CipAttributeType attributeType)
        {
            var attributes = attributeType == CipAttributeType.ClassAttribute
                ? cipObject.ClassAttributes
                : cipObject.InstanceAttributes;
            var cipAttribute = attributes.First(item => item.Id == attributeId);

            // Encoding the definition's info and decoding it into the new instance carries the
            // type details across without sharing objects with the model.
            var encodedAttributeInfo = cipAttribute.EncodeAttributeInfo();
            CipAttribute attribute;
            if (cipAttribute.DataType == CipAttributeDataType.FormalStructure)
            {
                attribute = new CipStructureAttribute();
            }
            else if(cipAttribute.DataType == CipAttributeDataType.FormalArray)
            {
                attribute = new CipArrayAttribute();
            }
            else
            {
                attribute = CipElementaryAttribute.CreateAttribute(cipAttribute.DataType);
            }

            attribute.DecodeAttributeInfo(encodedAttributeInfo); // to get element attribute info for formal array and structure
            // These fields are copied separately because the info encoding does not carry them;
            // for elementary types it holds only the data type byte.
            attribute.Id = cipAttribute.Id;
            attribute.Type = cipAttribute.Type;
            attribute.AccessRule = cipAttribute.AccessRule;

            return attribute;
        }


        protected abstract void CheckPreconditionBeforeCreatingRequest();
        protected abstract void CheckPreconditionBeforeMappingResponse();
        protected abstract CipTransactionRequest CreateRequest();
        protected abstract void MapResponse(CipTransactionResponse response);


        private void CheckAddress()
        {
            if (Address == null)
            {
                throw new Exception("The address is not set.");
            }
        }

        /// <summary>
        /// Throws on either a communication failure or a device's negative answer, so MapResponse
        /// never sees either.
        /// </summary>
        private void CheckResponseError(CipTransactionResponse response)
        {
            if (IsErrorResponse(response))
            {
                var errorInfo = GetErrorInfoFromTransactionResponse(response);
                throw new Exception(String.Format("Transaction response error: {0}", errorInfo));
            }
        }

        private bool IsErrorResponse(CipTransactionResponse response)
        {
            return IsCommunicationErrorResponse(response) || IsDeviceNegativeResponse(response);
        }

        private bool IsCommunicationErrorResponse(CipTransactionResponse response)
        {
            return response.ErrorInformation != null;
        }

        private bool IsDeviceNegativeResponse(CipTransactionResponse response)
        {
            // Any nonzero general status counts as negative.
            return response.GeneralStatus != 0;
        }

        /// <summary>
        /// The communication error is checked first, so if both conditions hold the message says
        /// "Communication Error". The status is printed as two hex digits, for example 8 becomes
        /// "08".
        /// </summary>
        private string GetErrorInfoFromTransactionResponse(CipTransactionResponse response)
        {
            var errorInfo = string.Empty;
            if (IsCommunicationErrorResponse(response))
            {
                errorInfo = "Communication Error";
            }
            else if (IsDeviceNegativeResponse(response))
            {
                errorInfo = string.Format("Negative response from device, General Status Code: {0:X2}.", response.GeneralStatus);
            }
            return errorInfo;
        }
    }
}
