/*
 * Maps the replies of a batch of CIP transactions back onto device parameters in a working copy.
 * MapResponses takes each response and pairs it by Id with its request. It then finds the
 * parameter mappings whose attribute mappings address the same object and attributes under that
 * service. Get-family replies have their values read out, and every other reply is handled as a
 * write reply. On failure the error is recorded on the affected parameters; in a pre-read pass a
 * failed read also marks dependent write parameters insecure and adds them to the shared
 * cannot-be-written list, which later passes then skip. Successful replies also refresh the
 * caller's dictionary of pre-read attribute bytes in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Zallanex.CIPLibrary.Communication.Cip.Util;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipStringTypes;
using Zallanex.CIPLibrary.Communication.Cip.ParameterMapping;
using Fdt;
using Fdt.Communication;
using Fdt.Communication.Cip;
using MmSoftware.DtmManager.Parameter;
using MmSoftware.DtmManager.Parameter.Interfaces.Base;
using MmSoftware.DtmManager.Parameter.ParameterAccess;

namespace Zallanex.CIPLibrary.Communication.Cip.EipBusMapping
{
	
	/// <summary>
	/// The constructor keeps the caller's collections by reference, so entries added to the
	/// cannot-be-written list and values replaced in the pre-read dictionary are visible to the
	/// caller after mapping.
	/// </summary>
	internal class EipResponseMapper
	{
		
		/// <summary>
		/// Parameters the current operation writes; during a pre-read pass these are neither
		/// updated nor given error info.
		/// </summary>
		private readonly ReadOnlyCollection<ParameterWriteRequest> _writeRequests;
		
		private readonly IEnumerable<CipParameterMappingBase> _parameterMappings;
		
		private readonly IWorkingCopy _workingCopy;
		
		/// <summary>
		/// Keyed by a parameter to be written, each value lists ids of parameters read beforehand
		/// for it; a failed pre-read of any listed id marks the key insecure.
		/// </summary>
		private readonly IDictionary<string, IEnumerable<string>> _writeAndPrereadMapping;
		
		/// <summary>
		/// Entries whose mapping the request addresses get their bytes replaced on success; when
		/// extraction yields no bytes the previous value stays.
		/// </summary>
		private readonly Dictionary<CipAttributeMapping, byte[]> _prereadAttributesValue;
		
		/// <summary>
		/// Grows during a pre-read pass and is consulted by IsParameterFailedToWrite in later
		/// normal and write passes.
		/// </summary>
		private readonly List<string> _parametersCanNotBeWritten;
		
		/// <summary>
		/// Overwritten by every MapResponses call and stays set until the next one.
		/// </summary>
		private bool _processingPrereadRequests;
		
		public EipResponseMapper(ReadOnlyCollection<ParameterWriteRequest> writeRequests, IEnumerable<CipParameterMappingBase> parameterMappings, IWorkingCopy workingCopy, IDictionary<string, IEnumerable<string>> writeAndPrereadMapping, Dictionary<CipAttributeMapping, byte[]> prereadAttributesValue, List<string> parametersCanNotBeWritten)
		{
			this._writeRequests = writeRequests;
			this._parameterMappings = parameterMappings;
			this._workingCopy = workingCopy;
			this._writeAndPrereadMapping = writeAndPrereadMapping;
			this._prereadAttributesValue = prereadAttributesValue;
			this._parametersCanNotBeWritten = parametersCanNotBeWritten;
			this._processingPrereadRequests = false;
		}

		/// <summary>
		/// Responses are handled in list order; an unknown response type or a response without a
		/// matching request throws and leaves the remaining responses unmapped.
		/// </summary>
		public void MapResponses(FdtList<TransactionResponse> results, FdtList<TransactionRequest> requests, bool processingPrereadRequests)
		{
			this._processingPrereadRequests = processingPrereadRequests;
			foreach (TransactionResponse response in results)
			{
				this.MapResponse(response, requests);
			}
		}

		/// <summary>
		/// Anything that is not a reply to a get service, including replies to unrelated services,
		/// goes down the write path.
		/// </summary>
		private void MapResponse(TransactionResponse response, IEnumerable<TransactionRequest> requests)
		{
			CipTransactionResponse cipResponse = response as CipTransactionResponse;
			if (cipResponse == null)
			{
				throw new ArgumentException(string.Format("Can't handle response type {0}.", response.GetType().AssemblyQualifiedName));
			}
			CipTransactionRequest correspondingRequest = this.FindCorrespondingRequest(cipResponse.Id, requests);
			IEnumerable<CipParameterMappingBase> correspondingParameterMappings = this.FindCorrespondingParameterMappings(correspondingRequest);
			if (this.IsReadResponse(cipResponse))
			{
				this.MapReadResponse(cipResponse, correspondingParameterMappings, correspondingRequest);
				return;
			}
			this.MapWriteResponse(cipResponse, correspondingParameterMappings, correspondingRequest);
		}
		
		/// <summary>
		/// Matching is by transaction Id only; the first request with that Id wins, and a match
		/// that is not a CipTransactionRequest counts as no match.
		/// </summary>
		private CipTransactionRequest FindCorrespondingRequest(string transactionId, IEnumerable<TransactionRequest> requests)
		{
			CipTransactionRequest cipRequest = requests.FirstOrDefault((TransactionRequest request) => request.Id == transactionId) as CipTransactionRequest;
			if (cipRequest == null)
			{
				throw new FdtOperationFailedException("Can't find corresponding transaction request.");
			}
			return cipRequest;
		}
		
		/// <summary>
		/// The result keeps the order of the constructor's mapping list, which
		/// GetCipStringIDataFromAttributeValueBytes relies on to pick a string by position. A
		/// parameter mapping is added once even when several of its attribute mappings match.
		/// </summary>
		private IEnumerable<CipParameterMappingBase> FindCorrespondingParameterMappings(CipTransactionRequest request)
		{
			List<CipParameterMappingBase> correspondingParameterMappings = new List<CipParameterMappingBase>();
			foreach (CipParameterMappingBase parameterMapping in this._parameterMappings)
			{
				IEnumerable<CipAttributeMapping> attributeMappings = parameterMapping.AttributeMappings;
				if (attributeMappings.Any((CipAttributeMapping attributeMapping) => this.IsCorrespondingAttributeMapping(attributeMapping, request)))
				{
					correspondingParameterMappings.Add(parameterMapping);
				}
			}
			return correspondingParameterMappings;
		}
		
		/// <summary>
		/// Single-attribute services are tested first, because their request address carries the
		/// attribute and is compared by class and instance only. For other services the full
		/// addresses must be equal and the service must appear in the mapping's get or set
		/// services. The all-attributes services then match every attribute of the object, and the
		/// list services match only when the id occurs in the request data. Any other service
		/// yields false.
		/// </summary>
		private bool IsCorrespondingAttributeMapping(CipAttributeMapping attributeMapping, CipTransactionRequest request)
		{
			if (this.IsAttributeMappingSingleRequest(attributeMapping, request))
			{
				return true;
			}
			if (
				!CipTypeComparer.AreObjectAddressesEqual(
					attributeMapping.Address,
					request.Address))
			{
				return false;
			}
			bool correspondingMapping = false;
			if (attributeMapping.CipGetServices.Contains((CipTransactionRequest.ServiceCodes)request.ServiceCode))
			{
				if (request.ServiceCode == (byte)CipTransactionRequest.ServiceCodes.GetAttributesAll)
				{
					correspondingMapping = true;
				}
				else if (request.ServiceCode == (byte)CipTransactionRequest.ServiceCodes.GetAttributeList)
				{
					correspondingMapping = this.IsAttributeInGetAttributesListRequest(attributeMapping, request);
				}
			}
			else if (attributeMapping.CipSetServices.Contains((CipTransactionRequest.ServiceCodes)request.ServiceCode))
			{
				if (request.ServiceCode == (byte)CipTransactionRequest.ServiceCodes.SetAttributesAll)
				{
					correspondingMapping = true;
				}
				else if (request.ServiceCode == (byte)CipTransactionRequest.ServiceCodes.SetAttributeList)
				{
					correspondingMapping = this.IsAttributeInSetAttributesListRequest(attributeMapping, request);
				}
			}
			return correspondingMapping;
		}
		
		private bool IsAttributeMappingSingleRequest(CipAttributeMapping attributeMapping, CipTransactionRequest request)
		{
			if (request.ServiceCode == (byte)CipTransactionRequest.ServiceCodes.GetAttributeSingle
				|| request.ServiceCode == (byte)CipTransactionRequest.ServiceCodes.SetAttributeSingle)
			{
				if (CipTypeComparer.AreObjectAddressesEqualByClassIdAndInstanceId(
					attributeMapping.Address,
					request.Address))
				{
					// GetValueOrDefault turns a missing attribute into 0, so the null test keeps a
					// mapping for attribute 0 from matching a request that names no attribute.
					return attributeMapping.AttributeId == request.Address.OId.Attribute.GetValueOrDefault() && request.Address.OId.Attribute != null;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Request data is an attribute count followed by attribute ids. The length test rejects an
		/// odd size after the first two bytes. For example, 7 bytes give (7 - 2) % 2 = 1 and return
		/// false, while 6 bytes pass and are scanned.
		/// </summary>
		private bool IsAttributeInGetAttributesListRequest(CipAttributeMapping attributeMapping, CipTransactionRequest request)
		{
			if (attributeMapping == null
			    || request == null
			    || request.TransactionData == null
			    || request.TransactionData.Length <= 0
			    || (request.TransactionData.Length - 2) % 2 != 0
			    || !CipTypeComparer.AreObjectAddressesEqual(attributeMapping.Address, request.Address)
			    || request.ServiceCode != (byte)CipTransactionRequest.ServiceCodes.GetAttributeList)
			{
				return false;
			}
			bool isAttributeMappingCorrespondingGetAttributeListRequest = false;
			// Starts after the count field and steps one attribute id at a time, stopping at the
			// first id equal to the mapping's.
			for (uint currentIndexPos = CipConstants.ByteLengthOfAttributeCount; currentIndexPos < request.TransactionData.Length; currentIndexPos += CipConstants.ByteLengthOfAttributeId)
			{
				ushort attributeIdFromTransactionData = this.GetAttributeIdFromTransactionData(request.TransactionData, (int)currentIndexPos);
				if (attributeIdFromTransactionData == attributeMapping.AttributeId)
				{
					isAttributeMappingCorrespondingGetAttributeListRequest = true;
					break;
				}
			}
			return isAttributeMappingCorrespondingGetAttributeListRequest;
		}
		
		/// <summary>
		/// After the count, set-list request data holds pairs of an attribute id and that
		/// attribute's value. Values differ in size, so each skipped value is measured by decoding
		/// it into the object's attribute definition and encoding it again. The scan ends at the
		/// first id equal to the mapping's.
		/// </summary>
		private bool IsAttributeInSetAttributesListRequest(CipAttributeMapping attributeMapping, CipTransactionRequest request)
		{
			if (attributeMapping == null
				|| request == null
			    || request.TransactionData == null
			    || request.TransactionData.Length <= 0
			    || !CipTypeComparer.AreObjectAddressesEqual(attributeMapping.Address, request.Address)
			    || request.ServiceCode != (byte)CipTransactionRequest.ServiceCodes.SetAttributeList)
			{
				return false;
			}
			bool isAttributeMappingCorrespondingSetAttributeListRequest = false;
			List<CipAttribute> cipAttributesOfObject = attributeMapping.GetCipObjectAttributes().ToList();
			// The first two bytes are skipped as the attribute count.
			int currentIndexPos = 2;
			while (currentIndexPos < request.TransactionData.Length)
			{
				ushort attributeIdInTransactionData = this.GetAttributeIdFromTransactionData(request.TransactionData, currentIndexPos);
				currentIndexPos += 2;
				if (attributeIdInTransactionData == attributeMapping.AttributeId)
				{
					isAttributeMappingCorrespondingSetAttributeListRequest = true;
					break;
				}
				// The value starts right after the id. Decoding takes from all remaining bytes,
				// and the re-encoded length tells how far to advance to the next id. The decode
				// goes into the attribute instance obtained from GetCipObjectAttributes.
				CipAttribute attrInData = cipAttributesOfObject.Find((CipAttribute attribute) => attribute.Id == attributeIdInTransactionData);
				byte[] dataInSetAttributesListRequest = request.TransactionData.ToList().GetRange(
					currentIndexPos,
					request.TransactionData.Length - currentIndexPos).ToArray();
				attrInData.DecodeAttributeValue(dataInSetAttributesListRequest);
				int attrDataLength = attrInData.EncodeAttributeValue().Length;
				currentIndexPos += attrDataLength;
			}
			return isAttributeMappingCorrespondingSetAttributeListRequest;
		}
		
		/// <summary>
		/// Reads the 16-bit id at startPos with the byte order used by BitOperations.ToUInt16.
		/// </summary>
		private ushort GetAttributeIdFromTransactionData(byte[] transactionData, int startPos)
		{
			return BitOperations.ToUInt16(transactionData, startPos);
		}

		/// <summary>
		/// True only for replies to GetAttributesAll, GetAttributeList or GetAttributeSingle, as
		/// judged by CipTypeComparer.IsReplyServiceCode on the reply service code.
		/// </summary>
		private bool IsReadResponse(CipTransactionResponse response)
		{
			return CipTypeComparer.IsReplyServiceCode(response.ReplyServiceCode, (byte)CipTransactionRequest.ServiceCodes.GetAttributesAll)
				|| CipTypeComparer.IsReplyServiceCode(response.ReplyServiceCode, (byte)CipTransactionRequest.ServiceCodes.GetAttributeList)
				|| CipTypeComparer.IsReplyServiceCode(response.ReplyServiceCode, (byte)CipTransactionRequest.ServiceCodes.GetAttributeSingle);
		}
		
		/// <summary>
		/// An error goes through UpdateInfluencedParametersState so the pre-read rules apply. On
		/// success the parameters are updated before the pre-read dictionary, and both steps share
		/// one copy of the reply data.
		/// </summary>
		private void MapReadResponse(CipTransactionResponse response, IEnumerable<CipParameterMappingBase> parameterMappings, CipTransactionRequest request)
		{
			if (this.IsErrorResponse(response))
			{
				string errorInfo = this.GetErrorInfoFromTransactionResponse(response);
				this.UpdateInfluencedParametersState(parameterMappings, errorInfo);
			}
			else
			{
				// Clone yields a separate array, so nothing below can change the response's own
				// bytes.
				byte[] responseData = response.TransactionData.Clone() as byte[];
				this.UpdateParametersByReadResponseData(parameterMappings, responseData, request);
				this.UpdatePrereadAttributesByReadResponseData(responseData, request);
			}
		}
		
		/// <summary>
		/// Unlike the read path, an error here is written to every corresponding parameter
		/// regardless of the pre-read flag. A successful reply is parsed only when it carries data
		/// and the request was not SetAttributesAll.
		/// </summary>
		private void MapWriteResponse(CipTransactionResponse response, IEnumerable<CipParameterMappingBase> parameterMappings, CipTransactionRequest request)
		{
			if (this.IsErrorResponse(response))
			{
				string errorInfo = this.GetErrorInfoFromTransactionResponse(response);
				foreach (CipParameterMappingBase parameterMapping in parameterMappings)
				{
					parameterMapping.SetErrorInfo(errorInfo, this._workingCopy.ParameterAccess);
				}
			}
			else if (response.TransactionData != null && response.TransactionData.Length > 0 && request.ServiceCode != (byte)CipTransactionRequest.ServiceCodes.SetAttributesAll)
			{
				byte[] responseData = response.TransactionData.Clone() as byte[];
				this.UpdateParametersByWriteResponseData(parameterMappings, responseData, request);
				this.UpdatePrereadAttributesByWriteResponseData(responseData, request);
			}
		}
		
		/// <summary>
		/// A communication error takes precedence over the status. A general status of 0x1F would
		/// read "General Status Code: 1F.". An empty string is returned when neither applies.
		/// </summary>
		private string GetErrorInfoFromTransactionResponse(CipTransactionResponse response)
		{
			string errorInfo = string.Empty;
			if (this.IsCommunicationErrorResponse(response))
			{
				errorInfo = "Communication Error";
			}
			else if (this.IsDeviceNegativeResponse(response))
			{
				errorInfo = string.Format("Negative response from device, General Status Code: {0:X2}.",
			                          response.GeneralStatus);
			}
			return errorInfo;
		}
		
		/// <summary>
		/// A response counts as failed when it carries communication error information or a
		/// non-zero general status.
		/// </summary>
		private bool IsErrorResponse(CipTransactionResponse response)
		{
			return this.IsCommunicationErrorResponse(response) || this.IsDeviceNegativeResponse(response);
		}
		
		private bool IsCommunicationErrorResponse(CipTransactionResponse response)
		{
			return response.ErrorInformation != null;
		}
		
		private bool IsDeviceNegativeResponse(CipTransactionResponse response)
		{
			return response.GeneralStatus != 0;
		}
		
		private void UpdateInfluencedParametersState(IEnumerable<CipParameterMappingBase> parameterMappings, string errorInfo)
		{
			foreach (CipParameterMappingBase parameterMapping in parameterMappings)
			{
				this.UpdateSingleInfluencedParameterState(parameterMapping, errorInfo);
			}
		}
		
		/// <summary>
		/// In a normal pass the error is always set. In a pre-read pass a parameter that is itself
		/// being written is left untouched. Any other parameter gets the error and also marks the
		/// write parameters that depend on it as insecure.
		/// </summary>
		private void UpdateSingleInfluencedParameterState(CipParameterMappingBase parameterMapping, string errorInfo)
		{
			if (!this._processingPrereadRequests || !this.IsParameterToWrite(parameterMapping))
			{
				parameterMapping.SetErrorInfo(errorInfo, this._workingCopy.ParameterAccess);
			}
			if (this._processingPrereadRequests && !this.IsParameterToWrite(parameterMapping))
			{
				this.SetInfluencedPrereadParametersToInsecure(parameterMapping, errorInfo);
			}
		}
		
		private bool IsParameterToWrite(CipParameterMappingBase parameterMapping)
		{
			return this._writeRequests.Any((ParameterWriteRequest request) => request.ParameterId == parameterMapping.ParameterId);
		}

		#region Related to read response data
		/// <summary>
		/// Parameters being written are skipped in a pre-read pass, and parameters already listed
		/// as not writable are skipped in a normal pass. A failure on one parameter is recorded on
		/// it and does not stop the others. Failures inside UpdateParameterValueByReadResponseData
		/// arrive wrapped, so the recorded text is the wrapper's message. The variable-length check
		/// is the exception, because it throws before the wrapping try.
		/// </summary>
		private void UpdateParametersByReadResponseData(IEnumerable<CipParameterMappingBase> parameterMappings, byte[] responseData, CipTransactionRequest request)
		{
			foreach (CipParameterMappingBase parameterMapping in parameterMappings)
			{
				if (!this._processingPrereadRequests || !this.IsParameterToWrite(parameterMapping))
				{
					if (this._processingPrereadRequests || !this.IsParameterFailedToWrite(parameterMapping))
					{
						try
						{
							this.UpdateParameterValueByReadResponseData(parameterMapping, responseData, request);
						}
						catch (Exception ex)
						{
							this.UpdateSingleInfluencedParameterState(parameterMapping, ex.Message);
							continue;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// ToList takes a snapshot because the loop writes back into the same dictionary, which
		/// must not be changed while it is being enumerated.
		/// </summary>
		private void UpdatePrereadAttributesByReadResponseData(byte[] responseData, CipTransactionRequest request)
		{
			IEnumerable<KeyValuePair<CipAttributeMapping, byte[]>> correspondingPrereadAttributesValue = this._prereadAttributesValue.Where((kvp) => this.IsCorrespondingAttributeMapping(kvp.Key, request)).ToList();
			foreach (KeyValuePair<CipAttributeMapping, byte[]> kvp in correspondingPrereadAttributesValue)
			{
				CipAttributeMapping attrMapping = kvp.Key;
				byte[] attrValueBytes = this.GetAttributeValueBytesFromReadResponseData(responseData, attrMapping, request.ServiceCode);
				if (attrValueBytes.Length > 0)
				{
					this._prereadAttributesValue[attrMapping] = attrValueBytes;
				}
			}
		}
		#endregion
		#region Related to write response data
		/// <summary>
		/// Same per-parameter error handling as the read path but without the pre-read filter:
		/// every corresponding parameter not already listed as not writable is updated.
		/// </summary>
		private void UpdateParametersByWriteResponseData(IEnumerable<CipParameterMappingBase> parameterMappings, byte[] responseData, CipTransactionRequest request)
		{
			foreach (CipParameterMappingBase parameterMapping in parameterMappings)
			{
				if (!this.IsParameterFailedToWrite(parameterMapping))
				{
					try
					{
						this.UpdateParameterValueByWriteResponseData(parameterMapping, responseData, request);
					}
					catch (Exception ex)
					{
						this.UpdateSingleInfluencedParameterState(parameterMapping, ex.Message);
						continue;
					}
				}
			}
		}
		
		/// <summary>
		/// Only a SetAttributeList reply is parsed for a value here; for other set services the
		/// empty array stays. In both cases structure and array mappings get the encoded info of
		/// their first attribute prefixed.
		/// </summary>
		private void UpdateParameterValueByWriteResponseData(CipParameterMappingBase parameterMapping, byte[] responseData, CipTransactionRequest request)
		{
			byte[] parameterValue = new byte[0];
			List<CipAttributeMapping> correspondingAttributeMappings = parameterMapping.AttributeMappings.Where(item => this.IsCorrespondingAttributeMapping(item, request)).ToList();
			if (correspondingAttributeMappings.Any(item => !item.GetCipAttribute().IsLengthFixed() )
			    && !this.IsValidParameterMappingForVariableLengthCipAttribute(correspondingAttributeMappings))
			{
				throw new Exception("The parameter mapping is not valid for variable length attribute.");
			}
			if (request.ServiceCode == (byte)CipTransactionRequest.ServiceCodes.SetAttributeList)
			{
				parameterValue = this.GetParameterValueFromAttributeListResponse(parameterMapping, correspondingAttributeMappings, responseData, request);
			}
			if (parameterMapping is CipParameterMapping<CipStructureAttribute> 
			    || parameterMapping is CipParameterMapping<CipArrayAttribute>)
			{
				parameterValue = this.AddAttributeInfoBytesToParameterValue(parameterMapping.AttributeMappings[0].GetCipAttribute(), parameterValue);
			}
			parameterMapping.SetValue(parameterValue, this._workingCopy.ParameterAccess);
		}
		
		/// <summary>
		/// Only a SetAttributeList reply can yield bytes here, so replies to other set services
		/// leave the dictionary unchanged.
		/// </summary>
		private void UpdatePrereadAttributesByWriteResponseData(byte[] responseData, CipTransactionRequest request)
		{
			IEnumerable<KeyValuePair<CipAttributeMapping, byte[]>> correspondingPrereadAttributesValue = this._prereadAttributesValue.Where((kvp) => this.IsCorrespondingAttributeMapping(kvp.Key, request)).ToList();
			foreach (KeyValuePair<CipAttributeMapping, byte[]> kvp in correspondingPrereadAttributesValue)
			{
				CipAttributeMapping attrMapping = kvp.Key;
				byte[] attrValueBytes = this.GetAttributeValueBytesFromWriteResponseData(responseData, attrMapping, request.ServiceCode);
				if (attrValueBytes.Length > 0)
				{
					this._prereadAttributesValue[attrMapping] = attrValueBytes;
				}
			}
		}
		
		/// <summary>
		/// Finds every write parameter whose pre-read list contains the failed parameter's id. Each
		/// one is marked insecure with the same error text and added to the cannot-be-written list.
		/// Write parameters already in that list are skipped.
		/// </summary>
		private void SetInfluencedPrereadParametersToInsecure(CipParameterMappingBase parameterMapping, string errorInfo)
		{
			foreach (KeyValuePair<string, IEnumerable<string>> kvp in this._writeAndPrereadMapping)
			{
				if (!this._parametersCanNotBeWritten.Exists(item => item == kvp.Key))
				{
					foreach (string id in kvp.Value)
					{
						if (id == parameterMapping.ParameterId)
						{
							this.SetParameterToInsecure(kvp.Key, errorInfo);
							this._parametersCanNotBeWritten.Add(kvp.Key);
						}
					}
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Membership test on the shared cannot-be-written list by parameter id.
		/// </summary>
		private bool IsParameterFailedToWrite(CipParameterMappingBase parameterMapping)
		{
			return this._parametersCanNotBeWritten.Any((parameterCanNotBeWritten) => parameterCanNotBeWritten == parameterMapping.ParameterId);
		}

		#region Mapping attribute value to device monitoring parameter
		/// <summary>
		/// Only the attribute mappings of this parameter that the request addresses are used. A
		/// variable-length attribute must be the only one addressed, since the variable-length
		/// paths take just the first mapping. Any failure while building or setting the value is
		/// rethrown wrapped, with the original as inner exception.
		/// </summary>
		private void UpdateParameterValueByReadResponseData(CipParameterMappingBase parameterMapping, byte[] responseData, CipTransactionRequest request)
		{
			byte[] parameterValue = new byte[0];
			List<CipAttributeMapping> correspondingAttributeMappings = parameterMapping.AttributeMappings.Where(item => this.IsCorrespondingAttributeMapping(item, request)).ToList();
			if (correspondingAttributeMappings.Any(item => !item.GetCipAttribute().IsLengthFixed())
			    && !this.IsValidParameterMappingForVariableLengthCipAttribute(correspondingAttributeMappings))
			{
				throw new Exception("The parameter mapping is not valid for variable length attribute.");
			}
			try
			{
				if (request.ServiceCode == (byte)CipTransactionRequest.ServiceCodes.GetAttributesAll)
				{
					parameterValue = this.GetParameterValueFromGetAttributesAllResponse(parameterMapping, correspondingAttributeMappings, responseData, request);
				}
				else if (request.ServiceCode == (byte)CipTransactionRequest.ServiceCodes.GetAttributeList)
				{
					parameterValue = this.GetParameterValueFromAttributeListResponse(parameterMapping, correspondingAttributeMappings, responseData, request);
				}
				else if (request.ServiceCode == (byte)CipTransactionRequest.ServiceCodes.GetAttributeSingle)
				{
					parameterValue = this.GetParameterValueFromGetAttributeSingleResponse(parameterMapping, correspondingAttributeMappings, responseData, request);
				}
				if (parameterMapping is CipParameterMapping<CipStructureAttribute> 
			    || parameterMapping is CipParameterMapping<CipArrayAttribute>)
				{
					parameterValue = this.AddAttributeInfoBytesToParameterValue(parameterMapping.AttributeMappings[0].GetCipAttribute(), parameterValue);
				}
				parameterMapping.SetValue(parameterValue, this._workingCopy.ParameterAccess);
			}
			catch (Exception ex)
			{
				throw new Exception("Failed to update the parameter value!", ex);
			}
		}
		
		/// <summary>
		/// Fixed-length attributes are merged into the parameter's current value from the working
		/// copy, so parts not covered by the addressed attributes keep their old content. Each
		/// attribute's bytes go to BitOperations.InsertByteData with the mapping's BitPosition, the
		/// attribute's bit position in the parameter and its valid bit length.
		/// </summary>
		private byte[] GetParameterValueFromGetAttributesAllResponse(CipParameterMappingBase parameterMapping, List<CipAttributeMapping> attributeMappings, byte[] transactionData, CipTransactionRequest request)
		{
			byte[] parameterValueBytes;
			if (attributeMappings.Any(item => !item.GetCipAttribute().IsLengthFixed()))
			{
				byte[] attrValueBytes = this.GetAttributeValueBytesFromGetAttributesAllResponseData(attributeMappings.First(), transactionData);
				parameterValueBytes = this.GetParameterValueFromVariableLengthAttributeValue(parameterMapping, attributeMappings.First(), attrValueBytes, request);
			}
			else
			{
				byte[] parameterValue = parameterMapping.GetValue(this._workingCopy.ParameterAccess);
				foreach (CipAttributeMapping attributeMapping in attributeMappings)
				{
					byte[] attrValueBytes = this.GetAttributeValueBytesFromGetAttributesAllResponseData(attributeMapping, transactionData);
					int bitPositionInParameter = parameterMapping.GetBitPositionOfAttribute(attributeMapping);
					int validBitLength = parameterMapping.GetBitLengthOfAttribute(attributeMapping);
					BitOperations.InsertByteData(attrValueBytes,
					                             parameterValue,
					                             attributeMapping.BitPosition,
					                             bitPositionInParameter,
					                             validBitLength);
				}
				parameterValueBytes = parameterValue;
			}
			return parameterValueBytes;
		}
		
		/// <summary>
		/// Same merge as the all-attributes case, but each attribute's bytes are located by id in
		/// the list reply; the write path also uses this for SetAttributeList replies. ToArray
		/// returns a new array rather than the buffer taken from the working copy.
		/// </summary>
		private byte[] GetParameterValueFromAttributeListResponse(CipParameterMappingBase parameterMapping, List<CipAttributeMapping> attributeMappings, byte[] transactionData, CipTransactionRequest request)
		{
			byte[] parameterValueBytes;
			if (attributeMappings.Any(item => !item.GetCipAttribute().IsLengthFixed()))
			{
				byte[] attrValueBytes = this.GetAttributeValueBytesFromAttributesListResponseData(attributeMappings.First(), transactionData);
				parameterValueBytes = this.GetParameterValueFromVariableLengthAttributeValue(parameterMapping, attributeMappings.First(), attrValueBytes, request);
			}
			else
			{
				byte[] parameterValue = parameterMapping.GetValue(this._workingCopy.ParameterAccess);
				foreach (CipAttributeMapping attributeMapping in attributeMappings)
				{
					byte[] attrValueBytes = this.GetAttributeValueBytesFromAttributesListResponseData(attributeMapping, transactionData);
					int bitPositionInParameter = parameterMapping.GetBitPositionOfAttribute(attributeMapping);
					int validBitLength = parameterMapping.GetBitLengthOfAttribute(attributeMapping);
					BitOperations.InsertByteData(attrValueBytes,
					                             parameterValue,
					                             attributeMapping.BitPosition,
					                             bitPositionInParameter,
					                             validBitLength);
				}
				parameterValueBytes = parameterValue;
			}
			return parameterValueBytes.ToArray();
		}
		
		/// <summary>
		/// A single reply holds only the addressed attribute's bytes, so the same bytes are
		/// inserted for every corresponding mapping.
		/// </summary>
		private byte[] GetParameterValueFromGetAttributeSingleResponse(CipParameterMappingBase parameterMapping, List<CipAttributeMapping> attributeMappings, byte[] transactionData, CipTransactionRequest request)
		{
			byte[] parameterValueBytes;
			byte[] attrValueBytes = this.GetAttributeValueBytesFromGetAttributeSingleResponseData(transactionData);
			if (attributeMappings.Any(item => !item.GetCipAttribute().IsLengthFixed()))
			{
				parameterValueBytes = this.GetParameterValueFromVariableLengthAttributeValue(parameterMapping, attributeMappings.First(), attrValueBytes, request);
			}
			else
			{
				byte[] parameterValue = parameterMapping.GetValue(this._workingCopy.ParameterAccess);
				foreach (CipAttributeMapping attributeMapping in attributeMappings)
				{
					int bitPositionInParameter = parameterMapping.GetBitPositionOfAttribute(attributeMapping);
					int validBitLength = parameterMapping.GetBitLengthOfAttribute(attributeMapping);
					BitOperations.InsertByteData(attrValueBytes,
					                             parameterValue,
					                             attributeMapping.BitPosition,
					                             bitPositionInParameter,
					                             validBitLength);
				}
				parameterValueBytes = parameterValue;
			}
			return parameterValueBytes;
		}
		
		/// <summary>
		/// Elementary attributes reaching this point are strings whose header is stripped;
		/// structure and array values pass through unchanged.
		/// </summary>
		private byte[] GetParameterValueFromVariableLengthAttributeValue(CipParameterMappingBase parameterMapping, CipAttributeMapping attributeMapping, byte[] attributeValue, CipTransactionRequest request)
		{
			byte[] parameterValueBytes;
			CipAttribute attribute = attributeMapping.GetCipAttribute();
			if (attribute is CipElementaryAttribute)
			{
				parameterValueBytes = this.GetParameterValueFromVariableLengthElementaryAttributeValue(parameterMapping, attribute.DataType, attributeValue, request);
			}
			else
			{
				parameterValueBytes = attributeValue;
			}
			return parameterValueBytes;
		}
		
		/// <summary>
		/// Strips the leading header bytes: 1 for SHORT_STRING, 2 for STRING and STRING2, 4 for
		/// STRINGN. For example, SHORT_STRING bytes [3, 'a', 'b', 'c'] give ['a', 'b', 'c'].
		/// STRINGI is split by mapping position instead, and any other data type throws.
		/// </summary>
		private byte[] GetParameterValueFromVariableLengthElementaryAttributeValue(CipParameterMappingBase parameterMapping, CipAttributeDataType attributeDataType, byte[] attributeValue, CipTransactionRequest request)
		{
			byte[] parameterValueBytes;
			if (attributeDataType == CipAttributeDataType.SHORT_STRING)
			{
				int shortStringStartIndex = 1;
				parameterValueBytes = this.GetStringDataFromAttributeValueBytes(shortStringStartIndex, attributeValue);
			}
			else if (attributeDataType == CipAttributeDataType.STRING || attributeDataType == CipAttributeDataType.STRING2)
			{
				int stringStartIndex = 2;
				parameterValueBytes = this.GetStringDataFromAttributeValueBytes(stringStartIndex, attributeValue);
			}
			else if (attributeDataType == CipAttributeDataType.STRINGN)
			{
				int stringStartIndex = 4;
				parameterValueBytes = this.GetStringDataFromAttributeValueBytes(stringStartIndex, attributeValue);
			}
			else if (attributeDataType == CipAttributeDataType.STRINGI)
			{
				parameterValueBytes = this.GetCipStringIDataFromAttributeValueBytes(parameterMapping, attributeValue, request);
			}
			else
			{
				throw new Exception(string.Format("Not expected CipDatatype: {0}", attributeDataType));
			}
			return parameterValueBytes;
		}
		
		/// <summary>
		/// Walks the attribute layout of the all-attributes reply in order. Each attribute is
		/// decoded from the remaining bytes into a fresh instance to learn its length, until the
		/// wanted id is reached. Throws if the data runs out first or if the wanted value encodes
		/// to no bytes.
		/// </summary>
		private byte[] GetAttributeValueBytesFromGetAttributesAllResponseData(CipAttributeMapping attributeMapping, byte[] responseData)
		{
			byte[] attrValueBytes = new byte[0];
			int readCount = 0;
			foreach (CipAttribute attribute in attributeMapping.GetStructureOfGetAttributesAll())
			{
				if (readCount >= responseData.Length)
				{
					break;
				}
				byte[] data = responseData.ToList().GetRange(
					readCount,
					responseData.Length - readCount).ToArray();
				CipAttribute attrInData = this.CreateCipAttribute(
					attributeMapping.GetCipObject(),
					attribute.Id,
					attributeMapping.AttributeType);
				int attrDataLength;
				attrInData.DecodeAttributeValue(data, out attrDataLength);
				byte[] attributeValueBytes = attrInData.EncodeAttributeValue();
				// The offset advances by the decoded length reported by DecodeAttributeValue, not
				// by the re-encoded size.
				readCount += attrDataLength;
				if (attribute.Id == attributeMapping.AttributeId)
				{
					attrValueBytes = attributeValueBytes;
					break;
				}
			}
			if (attrValueBytes.Length == 0)
			{
				throw new Exception(string.Format("No response data for this attribute (ID={0})!",
				                                  attributeMapping.AttributeId));
			}
			return attrValueBytes;
		}
		
		/// <summary>
		/// List reply data is a count, then per attribute its id and status, followed by its value
		/// only when the status is success. Failed attributes advance by id and status alone.
		/// Returns an empty array when the id is absent or its status is not success.
		/// </summary>
		private byte[] GetAttributeValueBytesFromAttributesListResponseData(CipAttributeMapping attributeMapping, byte[] responseData)
		{
			byte[] attrValueBytes = new byte[0];
			uint readCount = CipConstants.ByteLengthOfAttributeCount;
			while (readCount < responseData.Length)
			{
				ushort attributeId = this.GetAttributeIdFromTransactionData(responseData, (int)readCount);
				readCount += CipConstants.ByteLengthOfAttributeId;
				ushort attributeStatus = this.GetAttributeStatusFromTransactionData(new byte[] { responseData[readCount], responseData[readCount + 1] });
				readCount += CipConstants.ByteLengthOfAttributeStatus;
				int attrDataLength = 0;
				if (CipTypeComparer.IsAttributeStatusSuccess(attributeStatus))
				{
					byte[] data = responseData.ToList().GetRange(
						(int)readCount,
						responseData.Length - (int)readCount).ToArray();
					CipAttribute attrInData = this.CreateCipAttribute(attributeMapping.GetCipObject(), attributeId, attributeMapping.AttributeType);
					attrInData.DecodeAttributeValue(data, out attrDataLength);
					byte[] attributeValueBytes = attrInData.EncodeAttributeValue();
					if (attributeId == attributeMapping.AttributeId)
					{
						attrValueBytes = attributeValueBytes;
					}
				}
				readCount += (uint)attrDataLength;
				if (attributeId == attributeMapping.AttributeId)
				{
					break;
				}
			}
			return attrValueBytes;
		}
		
		/// <summary>
		/// Builds a new attribute of the listed definition's kind and copies its info, id, type and
		/// access rule, so decoding reply data into it leaves the object's own attribute untouched.
		/// First throws InvalidOperationException when no attribute with that id is listed.
		/// </summary>
		private CipAttribute CreateCipAttribute(CipObject cipObject, ushort attributeId, CipAttributeType attributeType)
		{
			List<CipAttribute> cipAttributesOfObject = attributeType == CipAttributeType.ClassAttribute ? cipObject.ClassAttributes : cipObject.InstanceAttributes;
			CipAttribute cipAttributeFromList = cipAttributesOfObject.First((item) => item.Id == attributeId);
			byte[] attributeInfoBytes = cipAttributeFromList.EncodeAttributeInfo();
			CipAttribute cipAttribute;
			if (cipAttributeFromList.DataType == CipAttributeDataType.FormalStructure)
			{
				cipAttribute = new CipStructureAttribute();
			}
			else if (cipAttributeFromList.DataType == CipAttributeDataType.FormalArray)
			{
				cipAttribute = new CipArrayAttribute();
			}
			else
			{
				cipAttribute = CipElementaryAttribute.CreateAttribute(cipAttributeFromList.DataType);
			}
			cipAttribute.DecodeAttributeInfo(attributeInfoBytes);
			cipAttribute.Id = cipAttributeFromList.Id;
			cipAttribute.Type = cipAttributeFromList.Type;
			cipAttribute.AccessRule = cipAttributeFromList.AccessRule;
			return cipAttribute;
		}
		
		/// <summary>
		/// A single reply's data is the attribute value itself; null data yields an empty array.
		/// </summary>
		private byte[] GetAttributeValueBytesFromGetAttributeSingleResponseData(byte[] responseData)
		{
			byte[] attrValueBytes = new byte[0];
			if (responseData != null)
			{
				attrValueBytes = (byte[])responseData.Clone();
			}
			return attrValueBytes;
		}
		
		private byte[] GetStringDataFromAttributeValueBytes(int stringStartIndex, byte[] attributeValue)
		{
			return attributeValue.ToList().GetRange(stringStartIndex, attributeValue.Length - stringStartIndex).ToArray();
		}

		/// <summary>
		/// A STRINGI value holds several strings, one per parameter mapping the request addresses,
		/// matched by position. With mappings [A, B, C] and Number 3, mapping B takes the second
		/// string. A count mismatch or a mapping missing from the list throws.
		/// </summary>
		private byte[] GetCipStringIDataFromAttributeValueBytes(CipParameterMappingBase parameterMapping, byte[] attributeValue, CipTransactionRequest request)
		{
			int readCount;
			CipStringI cipStringI = CipStringI.DecodeString(attributeValue, out readCount);
			List<CipParameterMappingBase> correspondingParameterMappings = this.FindCorrespondingParameterMappings(request).ToList();
			if (cipStringI.Number != correspondingParameterMappings.Count())
			{
                 throw new Exception("No corresponding parameter mappings found for CIP STRINGI.");
			}
			int stringIndex = correspondingParameterMappings.FindIndex((item) => item.ParameterId == parameterMapping.ParameterId);
			if (stringIndex < 0)
			{
				throw new Exception("No corresponding parameter mapping found for CIP STRINGI international string.");
			}
			return cipStringI.Strings.ElementAt(stringIndex).InternationalString.StringContentBytes;
		}
		
		/// <summary>
		/// A variable-length attribute is accepted only as the sole corresponding attribute
		/// mapping.
		/// </summary>
		private bool IsValidParameterMappingForVariableLengthCipAttribute(IEnumerable<CipAttributeMapping> attributeMappings)
		{
			return attributeMappings.Count() == 1;
		}
		
		/// <summary>
		/// An unknown service code gives an empty array, which the pre-read update treats as
		/// nothing to store.
		/// </summary>
		private byte[] GetAttributeValueBytesFromReadResponseData(byte[] responseData, CipAttributeMapping attributeMapping, byte serviceCode)
		{
			byte[] attributeValueBytes = new byte[0];
			if (serviceCode == (byte)CipTransactionRequest.ServiceCodes.GetAttributesAll)
			{
				attributeValueBytes = this.GetAttributeValueBytesFromGetAttributesAllResponseData(attributeMapping, responseData);
			}
			else if (serviceCode == (byte)CipTransactionRequest.ServiceCodes.GetAttributeList)
			{
				attributeValueBytes = this.GetAttributeValueBytesFromAttributesListResponseData(attributeMapping, responseData);
			}
			else if (serviceCode == (byte)CipTransactionRequest.ServiceCodes.GetAttributeSingle)
			{
				attributeValueBytes = this.GetAttributeValueBytesFromGetAttributeSingleResponseData(responseData);
			}
			return attributeValueBytes;
		}
		
		/// <summary>
		/// Only a SetAttributeList reply carries per-attribute data; every other service gives an
		/// empty array.
		/// </summary>
		private byte[] GetAttributeValueBytesFromWriteResponseData(byte[] responseData, CipAttributeMapping attributeMapping, byte serviceCode)
		{
			byte[] attributeValueBytes = new byte[0];
			if (serviceCode == (byte)CipTransactionRequest.ServiceCodes.SetAttributeList)
			{
				attributeValueBytes = this.GetAttributeValueBytesFromAttributesListResponseData(attributeMapping, responseData);
			}
			return attributeValueBytes;
		}
		
		/// <summary>
		/// A parameter that is not returned or does not expose IOnlineProperties is left unchanged.
		/// </summary>
		private void SetParameterToInsecure(string parameterId, string errorInfo)
		{
			IOnlineProperties onlineProperties = this._workingCopy.ParameterAccess.GetParameter(parameterId) as IOnlineProperties;
			if (onlineProperties != null)
			{
				onlineProperties.IsInsecure = true;
				onlineProperties.ErrorInfo = errorInfo;
			}
		}
		
		private ushort GetAttributeStatusFromTransactionData(IEnumerable<byte> attributeStatusBytesInTransactionData)
		{
			return BitOperations.ToUInt16(attributeStatusBytesInTransactionData.ToArray(), 0);
		}
		
		/// <summary>
		/// The result is the encoded attribute info followed by the value bytes, in that order.
		/// </summary>
		private byte[] AddAttributeInfoBytesToParameterValue(CipAttribute cipAttribute, IEnumerable<byte> parameterValue)
		{
			byte[] attributeInfoBytes = cipAttribute.EncodeAttributeInfo();
			List<byte> parameterValueWithAttributeInfoBytes = new List<byte>();
			parameterValueWithAttributeInfoBytes.AddRange(attributeInfoBytes);
			parameterValueWithAttributeInfoBytes.AddRange(parameterValue);
			return parameterValueWithAttributeInfoBytes.ToArray();
		}
		#endregion
	}
}
