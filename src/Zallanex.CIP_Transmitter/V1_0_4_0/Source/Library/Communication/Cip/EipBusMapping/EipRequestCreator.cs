/*
 * Turns a DTM's parameter read and write requests into CIP transaction requests (Get/Set
 * Attributes All, List or Single), grouped by object address, using each parameter's CIP attribute
 * mappings. CreatePrereadRequests works out what must be read before the writes: insecure
 * parameters that share an attribute with a written parameter but are not written themselves,
 * attributes whose bits no mapping fully covers, and members of Set_Attributes_All structures. It
 * stores these in the collections handed to the constructor. CreateNormalRequests then builds
 * write requests followed by read requests. Write payloads start from any preread attribute bytes
 * and overlay bit fields cut out of the current parameter values. The preread lookup only works if
 * CreatePrereadRequests has filled _attributesToPreread first.
 */
using Fdt;
using Fdt.Cip;
using Fdt.Communication;
using Fdt.Communication.Cip;
using MmSoftware.DtmManager.Parameter;
using MmSoftware.DtmManager.Parameter.Interfaces.Base;
using Zallanex.CIPLibrary.Communication.Cip.CipModeling;
using Zallanex.CIPLibrary.Communication.Cip.ParameterMapping;
using Zallanex.CIPLibrary.Communication.Cip.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Zallanex.CIPLibrary.Communication.Cip.EipBusMapping {

    /// <summary>
    /// Creates Cip transaction requests from DTM requests.
    /// </summary>
    internal class EipRequestCreator {

        /// <summary>
        /// Both request lists are only read here; CreateNormalRequests checks their counts, and the
        /// write list drives every preread computation.
        /// </summary>
        private readonly ReadOnlyCollection<ParameterReadRequest> _readRequests;
        private readonly ReadOnlyCollection<ParameterWriteRequest> _writeRequests;
        /// <summary>
        /// Every mapping known for the device. The code searches it linearly, and where two entries
        /// share a ParameterId the first one wins.
        /// </summary>
        private readonly IEnumerable<CipParameterMappingBase> _parameterMappings;
        /// <summary>
        /// Supplies the current parameter values for write payloads and the IOnlineProperties used
        /// to decide whether a parameter is insecure.
        /// </summary>
        private readonly IWorkingCopy _workingCopy;
        /// <summary>
        /// GetParametersToPreread clears and refills this: each key is a written parameter id, and
        /// its value lists the insecure parameters that share a readable attribute with it.
        /// </summary>
        private readonly IDictionary<string, IEnumerable<string>> _writeAndPrereadMapping;
        /// <summary>
        /// CreatePrereadRequests refills this with the raw attribute mappings to read.
        /// TryFillWithPrereadAttributeValue searches it when it builds fixed-length write data.
        /// </summary>
        private readonly List<CipAttributeMapping> _attributesToPreread;
        /// <summary>
        /// Keyed by the same mapping objects as _attributesToPreread. This class only ever stores
        /// null here, and only a non-null value is copied into write data, so any value it uses
        /// must be placed into this same dictionary after CreatePrereadRequests.
        /// </summary>
        private readonly Dictionary<CipAttributeMapping, byte[]> _prereadAttributesValue;
        /// <summary>
        /// Write requests for these parameter ids are dropped by CreateNormalRequests; this class
        /// never changes the list.
        /// </summary>
        private readonly List<string> _parametersCanNotBeWritten;

        /// <summary>
        /// Create a new instance of <see cref="EipRequestCreator"/>.
        /// </summary>
        public EipRequestCreator(ReadOnlyCollection<ParameterReadRequest> readRequests, ReadOnlyCollection<ParameterWriteRequest> writeRequests,
            IEnumerable<CipParameterMappingBase> parameterMappings, IWorkingCopy workingCopy, IDictionary<string, IEnumerable<string>> writeAndPrereadMapping,
            List<CipAttributeMapping> attributesToPreread, Dictionary<CipAttributeMapping, byte[]> prereadAttributesValue,
            List<string> parametersCanNotBeWritten) {

            // The collections are kept by reference, not copied, so the clearing and filling done
            // later is visible to every holder of the same objects.
            _readRequests = readRequests;
            _writeRequests = writeRequests;
            _parameterMappings = parameterMappings;
            _workingCopy = workingCopy;
            _writeAndPrereadMapping = writeAndPrereadMapping;
            _attributesToPreread = attributesToPreread;
            _prereadAttributesValue = prereadAttributesValue;
            _parametersCanNotBeWritten = parametersCanNotBeWritten;
        }

        /// <summary>
        /// Creates list of preread requests from parameter read and write requests.
        /// </summary>
        /// <returns> Preread requests. </returns>
        public FdtList<TransactionRequest> CreatePrereadRequests() {

            // Starting from empty makes each call recompute the preread set from the current write
            // requests, and it discards preread values stored earlier.
            _attributesToPreread.Clear();
            _prereadAttributesValue.Clear();

            // The parameter list is passed on so that attributes already read through one of those
            // parameters are not also read as raw attributes.
            ReadOnlyCollection<string> parametersToPreread = GetParametersToPreread();
            GetAttributesToPreread(parametersToPreread);

            var requests = new FdtList<TransactionRequest>();
            // Parameter reads come first in the returned list and raw attribute reads second; each
            // set is grouped into per-address Get requests.
            if (parametersToPreread.Count > 0) {
                requests.AddRange(CreateReadRequests(parametersToPreread));
            }
            if (_attributesToPreread.Any()) {
                requests.AddRange(CreateReadRequests(_attributesToPreread));
            }
            return requests;
        }

        /// <summary>
        /// Creates list of normal requests from parameter read and write requests.
        /// </summary>
        /// <returns> Normal requests. </returns>
        public FdtList<TransactionRequest> CreateNormalRequests() {

            // Write requests come before read requests in the result. An empty request list gives
            // an empty result.
            var requests = new FdtList<TransactionRequest>();
            if (_writeRequests.Count > 0) {
                // Where is lazy, so the _parametersCanNotBeWritten filter runs when the next line
                // enumerates it.
                IEnumerable<ParameterWriteRequest> performableWriteRequests = GetPerformableWriteRequests();
                IEnumerable<string> parametersToWrite = GetParametersFromWriteRequests(performableWriteRequests);
                requests.AddRange(CreateWriteRequests(parametersToWrite));
            }
            if (_readRequests.Count > 0) {
                // Duplicate read requests for one parameter collapse through a HashSet, so each
                // parameter's attributes are read once.
                IEnumerable<string> parametersToRead = GetParametersFromReadRequests(_readRequests);
                requests.AddRange(CreateReadRequests(parametersToRead));
            }
            return requests;
        }

        /// <summary>
        /// For each written parameter, takes its readable attribute mappings and collects the other
        /// parameters mapped to the same attribute (same address, id and type) that are insecure
        /// and not being written. The union of those ids is returned.
        /// </summary>
        private ReadOnlyCollection<string> GetParametersToPreread() {

            var parameterIds = new HashSet<string>();
            // Rebuilt from scratch on every call, so no entry is left over from earlier write
            // requests.
            _writeAndPrereadMapping.Clear();

            foreach (ParameterWriteRequest request in _writeRequests) {
                // Throws FdtOperationFailedException when a written parameter has no mapping.
                IEnumerable<CipAttributeMapping> attributeMappings = GetAttributeMappingsOfParameter(request.ParameterId);
                IEnumerable<CipAttributeMapping> readAbleAttributeMappings = FindReadableAttributeMappings(attributeMappings);
                IList<string> insecureParameters = GetInsecureParameters(readAbleAttributeMappings);
                if (insecureParameters.Any()) {
                    // Add needs each key to be new, so two write requests for the same parameter
                    // that both yield insecure neighbours make this call throw.
                    _writeAndPrereadMapping.Add(request.ParameterId, insecureParameters);
                    // UnionWith keeps a parameter shared by several written parameters only once
                    // in the preread list.
                    parameterIds.UnionWith(insecureParameters);
                }
            }
            return parameterIds.ToList().AsReadOnly();
        }

        /// <summary>
        /// Joins two sources: readable fixed-length attributes of written parameters that have bits
        /// no mapping covers, and the members of Set_Attributes_All structures those parameters
        /// write. Attributes already reached through parametersToPreread are removed; the rest go
        /// into _attributesToPreread with null placeholder values.
        /// </summary>
        private IEnumerable<CipAttributeMapping> GetAttributesToPreread(IEnumerable<string> parametersToPreread) {

            _attributesToPreread.Clear();
            _prereadAttributesValue.Clear();

            var attributesToPreread = new List<CipAttributeMapping>();
            // This uses every write request and does not remove those in
            // _parametersCanNotBeWritten, unlike CreateNormalRequests.
            IEnumerable<string> parametersToWrite = GetParametersFromWriteRequests(_writeRequests);
            var uniqueAttributesMappingsByWritableParameters = GetUniqueAttributeMappings(parametersToWrite).ToList();
            IEnumerable<CipAttributeMapping> readableAttributesByGetList = FindReadableAttributeMappings(uniqueAttributesMappingsByWritableParameters);
            // These are full-width mappings built fresh for attributes where some bits belong to
            // no parameter. Reading them keeps the device's value for those bits when the
            // attribute is written.
            attributesToPreread.AddRange(FindNotWhollyParameterizedAttributes(readableAttributesByGetList));

            // Set_Attributes_All writes every member of the structure at once, so each member
            // needs a known value; members already listed are skipped via Contains.
            IEnumerable<CipAttributeMapping> uniqueAttibuteMappingsAffectedBySetAll = FindAttributesUsedForSetAttributesAll(uniqueAttributesMappingsByWritableParameters);
            foreach (CipAttributeMapping attributeMapping in uniqueAttibuteMappingsAffectedBySetAll) {
                if (attributesToPreread.Contains(attributeMapping)) {
                    continue;
                }
                attributesToPreread.Add(attributeMapping);
            }

            // Uses the equality of CipAttributeMapping to drop mappings that the parameter preread
            // already reads.
            attributesToPreread = FilterOutAttributesIfAlreadyCoveredByParamtersToPreread(parametersToPreread, attributesToPreread);
            _attributesToPreread.AddRange(attributesToPreread);
            // A null value marks an attribute whose value has not been read yet.
            attributesToPreread.ForEach(item => _prereadAttributesValue[item] = null);

            return _attributesToPreread.AsReadOnly();
        }

        /// <summary>
        /// Filters lazily on the CIP attribute's own readability, not on which Get services the
        /// mapping lists.
        /// </summary>
        private IEnumerable<CipAttributeMapping> FindReadableAttributeMappings(IEnumerable<CipAttributeMapping> attributeMappings) {

            return attributeMappings.Where(item => item.GetCipAttribute().IsReadable());
        }

        /// <summary>
        /// Groups the mappings by address, widens each group with every mapping at that address
        /// from all parameter mappings, then splits it by attribute id and type. It returns a
        /// whole-attribute mapping for each fixed-length attribute with uncovered bits. Example: a
        /// 2-byte attribute whose only mapping covers bits 0–7 has bits 8–15 uncovered, so it is
        /// returned.
        /// </summary>
        private IEnumerable<CipAttributeMapping> FindNotWhollyParameterizedAttributes(IEnumerable<CipAttributeMapping> attributeMappings) {

            var resultList = new List<CipAttributeMapping>();
            Dictionary<ObjectAddress, List<CipAttributeMapping>> mapOfObjectAddressAndAttributeMappings = GetMapOfObjectAddressAndAttributeMappings(attributeMappings);
            // Only the value lists are extended, not the dictionary's keys, so this cannot disturb
            // the enumeration inside the callee.
            AddSameAddressAttributeMappingsFromParameterMappings(mapOfObjectAddressAndAttributeMappings);

            foreach (KeyValuePair<ObjectAddress, List<CipAttributeMapping>> kvp in mapOfObjectAddressAndAttributeMappings) {
                IEnumerable<KeyValuePair<ObjectAddress, List<CipAttributeMapping>>> groupedAttribtuesByTypeAndAddress = GroupAttributesByIdAndType(kvp.Key, kvp.Value);
                resultList.AddRange(FindNotWhollyParameterizedAttrFromAttrGroups(groupedAttribtuesByTypeAndAddress));
            }
            return resultList;
        }

        /// <summary>
        /// Because all parameter mappings are scanned, bits owned by parameters that are not being
        /// written still count as covered.
        /// </summary>
        private void AddSameAddressAttributeMappingsFromParameterMappings(Dictionary<ObjectAddress, List<CipAttributeMapping>> mapOfObjectAddressAndAttributeMappings) {

            foreach (KeyValuePair<ObjectAddress, List<CipAttributeMapping>> item in mapOfObjectAddressAndAttributeMappings) {
                ObjectAddress objectAddress = item.Key;
                List<CipAttributeMapping> sameAddressAttributeMappings = item.Value;
                foreach (CipParameterMappingBase parameterMapping in _parameterMappings) {
                    List<CipAttributeMapping> attributeMappingsOfParameterMapping = parameterMapping.AttributeMappings;

                    // Addresses are compared with CipTypeComparer, and Contains keeps a mapping
                    // already in the list from being added twice.
                    List<CipAttributeMapping> differentAttributeMappingsOfSameAddress = attributeMappingsOfParameterMapping.Where(attributeMapping =>
                        CipTypeComparer.AreObjectAddressesEqual(attributeMapping.Address, objectAddress) &&
                        !sameAddressAttributeMappings.Contains(attributeMapping)).ToList();
                    if (differentAttributeMappingsOfSameAddress.Any()) {
                        sameAddressAttributeMappings.AddRange(differentAttributeMappingsOfSameAddress);
                    }
                }
            }
        }

        /// <summary>
        /// Mappings with the same id but different CipAttributeType land in separate groups, and
        /// each group keeps the shared address. Grouping relies on the equality of Pair.
        /// </summary>
        private IEnumerable<KeyValuePair<ObjectAddress, List<CipAttributeMapping>>> GroupAttributesByIdAndType(ObjectAddress address, IEnumerable<CipAttributeMapping> attributeMappings) {

            var resultValue = new List<KeyValuePair<ObjectAddress, List<CipAttributeMapping>>>();
            IEnumerable<IGrouping<Pair<ushort, CipAttributeType>, CipAttributeMapping>> groupedMappings = attributeMappings.GroupBy(attributeMapping => new Pair<ushort, CipAttributeType>(attributeMapping.AttributeId, attributeMapping.AttributeType));

            foreach (IGrouping<Pair<ushort, CipAttributeType>, CipAttributeMapping> group in groupedMappings) {
                resultValue.Add(new KeyValuePair<ObjectAddress, List<CipAttributeMapping>>(address, group.ToList()));
            }
            return resultValue;
        }

        /// <summary>
        /// For each written mapping that offers Set_Attributes_All, walks the structure that
        /// service writes. For each member it reuses an existing mapping with the same address, id
        /// and type from any parameter, or else builds a whole-attribute mapping when the member is
        /// readable and fixed-length. Members that are neither mapped nor readable with a fixed
        /// length are left out.
        /// </summary>
        private IEnumerable<CipAttributeMapping> FindAttributesUsedForSetAttributesAll(IEnumerable<CipAttributeMapping> attributeMappings) {

            var setAllAttributeMappings = new List<CipAttributeMapping>();
            IEnumerable<CipAttributeMapping> attributesMappingsByWritableParms = attributeMappings.Where(item => item.CipSetServices.Contains(CipTransactionRequest.ServiceCodes.SetAttributesAll));

            foreach (CipAttributeMapping mapping in attributesMappingsByWritableParms) {
                foreach (CipModeling.CipAttributeTypes.CipAttribute attribute in mapping.GetStructureOfSetAttributesAll()) {

                    // Returns null when no parameter maps this member; that case falls through to
                    // the synthesized mapping below.
                    CipAttributeMapping foundAttributeMapping = FindAttributeMappingInParameterMappings(mapping.Address, attribute.Id, mapping.AttributeType);
                    if (setAllAttributeMappings.Contains(foundAttributeMapping)) {
                        continue;
                    }
                    if (foundAttributeMapping != null) {
                        setAllAttributeMappings.Add(foundAttributeMapping);
                        continue;
                    }
                    // The synthesized mapping spans bit 0 to the member's full width and copies
                    // the Get and Set service lists of the written mapping, not lists of its own.
                    if (attribute.IsReadable() && attribute.IsLengthFixed()) {
                        int bitLength = (int)attribute.GetByteLength() * CipConstants.BitLengthOfOneByte;
                        setAllAttributeMappings.Add(new CipAttributeMapping(
                            attribute.Id,
                            mapping.GetCipObject(),
                            mapping.AttributeType,
                            mapping.Address,
                            mapping.CipGetServices.ToList(),
                            mapping.CipSetServices.ToList(),
                            0,
                            bitLength));
                    }
                }
            }
            return setAllAttributeMappings;
        }

        /// <summary>
        /// Only the first mapping of each group decides whether the attribute is fixed-length and
        /// supplies its services. Variable-length groups are never returned, because there is no
        /// width to check them against.
        /// </summary>
        private IEnumerable<CipAttributeMapping> FindNotWhollyParameterizedAttrFromAttrGroups(IEnumerable<KeyValuePair<ObjectAddress, List<CipAttributeMapping>>> groupedAttributeMappings) {

            var resultList = new List<CipAttributeMapping>();
            foreach (KeyValuePair<ObjectAddress, List<CipAttributeMapping>> attributeMappingGroup in groupedAttributeMappings) {

                ObjectAddress address = attributeMappingGroup.Key;
                List<CipAttributeMapping> attributeMappings = attributeMappingGroup.Value;
                CipAttributeMapping firstAttributeMapping = attributeMappingGroup.Value.First();

                // The new mapping starts at bit 0 and covers GetCipAttributeByteLength bytes, so
                // reading it fetches the whole attribute.
                if (firstAttributeMapping.GetCipAttribute().IsLengthFixed()) {
                    uint attributeByteLength = firstAttributeMapping.GetCipAttributeByteLength();
                    if (!AreAllBitsOfAttributeParameterized(attributeMappings, attributeByteLength)) {
                        resultList.Add(new CipAttributeMapping(
                            firstAttributeMapping.AttributeId,
                            firstAttributeMapping.GetCipObject(),
                            firstAttributeMapping.AttributeType,
                            address,
                            firstAttributeMapping.CipGetServices.ToList(),
                            firstAttributeMapping.CipSetServices.ToList(),
                            0,
                            (int)attributeByteLength * CipConstants.BitLengthOfOneByte));
                    }
                }
            }
            return resultList;
        }

        /// <summary>
        /// Keeps the order of attributesToPreread and compares by CipAttributeMapping equality.
        /// Unmapped parameter ids throw from GetUniqueAttributeMappings.
        /// </summary>
        private List<CipAttributeMapping> FilterOutAttributesIfAlreadyCoveredByParamtersToPreread(IEnumerable<string> parametersToPreread, IEnumerable<CipAttributeMapping> attributesToPreread) {

            var attributesToPrereadFiltered = new List<CipAttributeMapping>();
            var mappingsOfParametersToPreread = GetUniqueAttributeMappings(parametersToPreread).ToList();
            foreach (CipAttributeMapping mapping in attributesToPreread) {
                if (!mappingsOfParametersToPreread.Contains(mapping)) {
                    attributesToPrereadFiltered.Add(mapping);
                }
            }
            return attributesToPrereadFiltered;
        }

        /// <summary>
        /// Returns the first match in parameter-mapping order, or null when no parameter maps this
        /// address, id and type.
        /// </summary>
        private CipAttributeMapping FindAttributeMappingInParameterMappings(ObjectAddress address, ushort attributeId, CipAttributeType attributeType) {

            CipAttributeMapping foundMapping = null;
            foreach (CipParameterMappingBase parameterMapping in _parameterMappings) {

                List<CipAttributeMapping> mappingsFromParameterMapping = parameterMapping.AttributeMappings;
                foundMapping = mappingsFromParameterMapping.FirstOrDefault(attributeMapping =>

                    CipTypeComparer.AreObjectAddressesEqual(attributeMapping.Address, address) &&
                    attributeMapping.AttributeId == attributeId &&
                    attributeMapping.AttributeType == attributeType);
                if (foundMapping != null) {
                    break;
                }
            }

            return foundMapping;
        }

        /// <summary>
        /// Marks each mapping's bit range in a zeroed buffer as wide as the attribute, then reports
        /// whether any bit stayed zero. Example: a 1-byte attribute with mappings covering bits 0–3
        /// and 4–7 gives true; with only the first mapping it gives false. An empty mapping list
        /// leaves every bit zero.
        /// </summary>
        private bool AreAllBitsOfAttributeParameterized(IEnumerable<CipAttributeMapping> attributeMappings, uint cipByteLength) {

            bool areAllBitsParameterized = true;
            var bytes = new byte[cipByteLength];
            byte[] byteData;

            foreach (CipAttributeMapping attributeMapping in attributeMappings) {
                byteData = new byte[attributeMapping.GetByteLength()];
                BitOperations.TurnOnAllBits(byteData);
                // Copies BitLength one-bits from bit 0 of the all-ones source into the buffer
                // starting at the mapping's BitPosition.
                BitOperations.InsertByteData(byteData, bytes, 0, attributeMapping.BitPosition, attributeMapping.BitLength);
            }
            if (BitOperations.HasZeroBit(bytes)) {
                areAllBitsParameterized = false;
            }
            return areAllBitsParameterized;
        }

        /// <summary>
        /// Collects, without duplicates and in first-seen order, the insecure parameters that share
        /// any of the given attribute mappings. Parameters that are themselves being written are
        /// excluded, which also removes the written parameter itself.
        /// </summary>
        private IList<string> GetInsecureParameters(IEnumerable<CipAttributeMapping> attributeMappings) {

            var insecureParameters = new List<string>();
            foreach (CipAttributeMapping item in attributeMappings) {
                IEnumerable<string> parameterIds = GetParameterIdsByAttributeMapping(item);
                // The Exists check stops one parameter reached through several attributes from
                // being listed more than once.
                IEnumerable<string> insecParameterIds = parameterIds.Where(parameterId => IsInsecureParameter(parameterId) &&
                                                                           _writeRequests.All(item1 => item1.ParameterId != parameterId) &&
                                                                           !insecureParameters.Exists(item2 => item2 == parameterId));
                insecureParameters.AddRange(insecParameterIds);
            }
            return insecureParameters;
        }

        /// <summary>
        /// Lazy: the parameter mappings are scanned again each time the result is enumerated.
        /// </summary>
        private IEnumerable<string> GetParameterIdsByAttributeMapping(CipAttributeMapping attributeMapping) {

            IEnumerable<string> parameterIds = _parameterMappings.Where(parameterMapping =>
                    ParameterHasSameAttribute(parameterMapping, attributeMapping))
                    .Select(parameterMapping => parameterMapping.ParameterId);
            return parameterIds;
        }

        /// <summary>
        /// A parameter whose object does not implement IOnlineProperties counts as secure.
        /// </summary>
        private bool IsInsecureParameter(string parameterId) {

            bool isInsecure = false;
            var onlineProperties = _workingCopy.ParameterAccess.GetParameter(parameterId) as IOnlineProperties;
            if (onlineProperties != null && onlineProperties.IsInsecure) {
                isInsecure = true;
            }
            return isInsecure;
        }

        /// <summary>
        /// Bit positions are not compared, so two parameters that use different bits of one
        /// attribute still count as sharing it.
        /// </summary>
        private bool ParameterHasSameAttribute(CipParameterMappingBase parameterMapping, CipAttributeMapping attributeMapping) {

            return parameterMapping.AttributeMappings.Any(mapping =>
                        CipTypeComparer.AreObjectAddressesEqual(mapping.Address, attributeMapping.Address) &&
                        mapping.AttributeId == attributeMapping.AttributeId
                        && mapping.AttributeType == attributeMapping.AttributeType);
        }

        /// <summary>
        /// Unmapped parameter ids throw here through GetAttributeMappingsOfParameter.
        /// </summary>
        private FdtList<TransactionRequest> CreateReadRequests(IEnumerable<string> parametersToRead) {

            IEnumerable<CipAttributeMapping> uniqueAttributeMappings = GetUniqueAttributeMappings(parametersToRead);
            return CreateReadRequests(uniqueAttributeMappings);
        }

        /// <summary>
        /// Each distinct address produces its own set of Get requests.
        /// </summary>
        private FdtList<TransactionRequest> CreateReadRequests(IEnumerable<CipAttributeMapping> attributesToRead) {

            var requests = new FdtList<TransactionRequest>();

            Dictionary<ObjectAddress, List<CipAttributeMapping>> addressAndAttributeMappings = GetMapOfObjectAddressAndAttributeMappings(attributesToRead);

            foreach (KeyValuePair<ObjectAddress, List<CipAttributeMapping>> addrAndMappings in addressAndAttributeMappings) {

                ObjectAddress objectAddress = addrAndMappings.Key;
                List<CipAttributeMapping> attributeMappings = addrAndMappings.Value;
                requests.AddRange(CreateGetAttributeRequests(objectAddress, attributeMappings));
            }
            return requests;
        }

        /// <summary>
        /// Mappings of all written parameters are collected once each and grouped per address; each
        /// address then produces its own Set requests.
        /// </summary>
        private FdtList<TransactionRequest> CreateWriteRequests(IEnumerable<string> parametersToWrite) {

            var requests = new FdtList<TransactionRequest>();

            Dictionary<ObjectAddress, List<CipAttributeMapping>> addressAndAttributeMappings = GetMapOfObjectAddressAndAttributeMappings(parametersToWrite);
            foreach (KeyValuePair<ObjectAddress, List<CipAttributeMapping>> addrAndMappings in addressAndAttributeMappings) {

                ObjectAddress objectAddress = addrAndMappings.Key;
                List<CipAttributeMapping> attributeMappings = addrAndMappings.Value;
                requests.AddRange(CreateSetAttributeRequests(objectAddress, attributeMappings));
            }
            return requests;
        }

        /// <summary>
        /// Keeps first-seen order and uses CipAttributeMapping equality to skip repeats, so a
        /// mapping shared by two parameters appears once.
        /// </summary>
        private IEnumerable<CipAttributeMapping> GetUniqueAttributeMappings(IEnumerable<string> parameterIds) {

            var uniqueAttributeMappings = new List<CipAttributeMapping>();
            foreach (string parameterId in parameterIds) {
                IEnumerable<CipAttributeMapping> attributeMappings = GetAttributeMappingsOfParameter(parameterId);
                foreach (CipAttributeMapping attributeMapping in attributeMappings) {

                    if (uniqueAttributeMappings.Contains((attributeMapping))) {
                        continue;
                    }
                    uniqueAttributeMappings.Add(attributeMapping);
                }
            }
            return uniqueAttributeMappings;
        }

        private Dictionary<ObjectAddress, List<CipAttributeMapping>> GetMapOfObjectAddressAndAttributeMappings(IEnumerable<string> parameterIds) {

            IEnumerable<CipAttributeMapping> attributeMappings = GetUniqueAttributeMappings(parameterIds);
            return GetMapOfObjectAddressAndAttributeMappings(attributeMappings);
        }

        /// <summary>
        /// Addresses are matched with CipTypeComparer by a linear scan over the keys, not by the
        /// dictionary's own hashing. The first address object seen becomes the key for all
        /// addresses equal to it.
        /// </summary>
        private Dictionary<ObjectAddress, List<CipAttributeMapping>> GetMapOfObjectAddressAndAttributeMappings(IEnumerable<CipAttributeMapping> attributeMappings) {

            var objAddrAndAttributeMappings = new Dictionary<ObjectAddress, List<CipAttributeMapping>>();

            ObjectAddress keyAddress;
            foreach (CipAttributeMapping attributeMapping in attributeMappings) {

                ObjectAddress objectAddress = attributeMapping.Address;

                keyAddress = objAddrAndAttributeMappings.Keys.FirstOrDefault(item => CipTypeComparer.AreObjectAddressesEqual(item, objectAddress));
                if (keyAddress == null) {

                    objAddrAndAttributeMappings.Add(objectAddress, new List<CipAttributeMapping>());
                    keyAddress = objectAddress;
                }
                if (!objAddrAndAttributeMappings[keyAddress].Contains(attributeMapping)) {
                    objAddrAndAttributeMappings[keyAddress].Add(attributeMapping);
                }
            }
            return objAddrAndAttributeMappings;
        }

        /// <summary>
        /// Tries services in a fixed order: Get_Attributes_All, then Get_Attribute_List, then
        /// Get_Attribute_Single. Mappings handled at one stage are removed from the next. A group
        /// of exactly one mapping that also offers Single skips All or List and falls through.
        /// Example: A(All, Single), B(List, Single), C(Single) give three Single requests, while A
        /// and B both offering All give one Get_Attributes_All.
        /// </summary>
        private FdtList<TransactionRequest> CreateGetAttributeRequests(ObjectAddress objectAddress, IEnumerable<CipAttributeMapping> attributeMappings) {

            var requests = new FdtList<TransactionRequest>();
            List<CipAttributeMapping> attributesToRead = attributeMappings.ToList();

            List<CipAttributeMapping> attributesForGetAllService = GetAttributeMappingsByCipGetService(attributesToRead, CipTransactionRequest.ServiceCodes.GetAttributesAll);
            // When the lone-mapping shortcut applies, that mapping stays in attributesToRead, so
            // the List stage can still gather it together with other mappings.
            if (attributesForGetAllService.Any() && !(IsPossibleToOptimizeAsGetAttributeSingle(attributesForGetAllService))) {

                requests.Add(CreateGetAllRequest(objectAddress));
                attributesToRead = attributesToRead.Where(item => !attributesForGetAllService.Contains(item)).ToList();
            }

            List<CipAttributeMapping> attributesForGetListService = GetAttributeMappingsByCipGetService(attributesToRead, CipTransactionRequest.ServiceCodes.GetAttributeList);
            if (attributesForGetListService.Any() && !(IsPossibleToOptimizeAsGetAttributeSingle(attributesForGetListService))) {

                requests.Add(CreateGetListRequest(objectAddress, attributesForGetListService));
                attributesToRead = attributesToRead.Where(item => !attributesForGetListService.Contains(item)).ToList();
            }

            List<CipAttributeMapping> attributesForGetSingleService = GetAttributeMappingsByCipGetService(attributesToRead, CipTransactionRequest.ServiceCodes.GetAttributeSingle);
            if (attributesForGetSingleService.Any()) {

                requests.AddRange(CreateGetSingleRequests(objectAddress, attributesForGetSingleService));
                attributesToRead = attributesToRead.Where(item => !attributesForGetSingleService.Contains(item)).ToList();
            }

            // Reached when some mapping offers none of the three Get services.
            if (attributesToRead.Any()) {

                throw new Exception("There is attribute mapping from which read transaction request cannot be created.");
            }
            return requests;
        }

        private List<CipAttributeMapping> GetAttributeMappingsByCipGetService(IEnumerable<CipAttributeMapping> attributeMappings, CipTransactionRequest.ServiceCodes serviceCode) {

            IEnumerable<CipAttributeMapping> attributeMappingsByService = attributeMappings.Where(attributeMapping => attributeMapping.CipGetServices.Contains(serviceCode));
            return attributeMappingsByService.ToList();
        }

        /// <summary>
        /// True only for exactly one non-null mapping that also lists the Single service; null or
        /// empty input gives false.
        /// </summary>
        private bool IsPossibleToOptimizeAsGetAttributeSingle(List<CipAttributeMapping> attributeMappings) {

            if (attributeMappings == null || !attributeMappings.Any()) {
                return false;
            }
            return attributeMappings.Count == 1 && attributeMappings[0] != null && attributeMappings[0].CipGetServices.Contains(CipTransactionRequest.ServiceCodes.GetAttributeSingle);
        }

        /// <summary>
        /// Get_Attributes_All carries no request data, just the object address.
        /// </summary>
        private TransactionRequest CreateGetAllRequest(ObjectAddress objectAddress) {

            var requestId = Guid.NewGuid().ToString();

            return new CipTransactionRequest(requestId, CipTransactionRequest.ServiceCodes.GetAttributesAll, objectAddress) {

                TransactionData = new byte[0]
            };
        }

        private TransactionRequest CreateGetListRequest(ObjectAddress objectAddress, IEnumerable<CipAttributeMapping> attributeMappings) {

            var requestId = Guid.NewGuid().ToString();

            return new CipTransactionRequest(requestId, CipTransactionRequest.ServiceCodes.GetAttributeList, objectAddress) {

                TransactionData = CreateTransactionDataOfGetAttributeList(attributeMappings)
            };
        }

        /// <summary>
        /// One request per distinct attribute id in ascending order. Mappings covering different
        /// bits of one attribute, or with different types but the same id, share one read.
        /// </summary>
        private FdtList<TransactionRequest> CreateGetSingleRequests(ObjectAddress objectAddress, IEnumerable<CipAttributeMapping> attributeMappings) {

            var requests = new FdtList<TransactionRequest>();
            var attributeIds = new HashSet<ushort>(attributeMappings.Select(attributeMapping => attributeMapping.AttributeId)).ToList();
            attributeIds.Sort();
            foreach (ushort attributeId in attributeIds) {

                requests.Add(CreateGetSingleRequest(objectAddress, attributeId));
            }
            return requests;
        }

        /// <summary>
        /// When the address has no attribute part, a clone gets the attribute id so the shared
        /// address is not changed; otherwise the address is used as it stands and attributeId is
        /// ignored. The byte cast keeps only the low 8 bits, so id 259 becomes 3.
        /// </summary>
        private TransactionRequest CreateGetSingleRequest(ObjectAddress objectAddress, ushort attributeId) {

            var requestId = Guid.NewGuid().ToString();
            ObjectAddress targetAddress = objectAddress;
            if (objectAddress.OId.Attribute == null) {

                targetAddress = objectAddress.Clone();
                targetAddress.OId.Attribute = (byte)attributeId;
            }
            return new CipTransactionRequest(requestId, CipTransactionRequest.ServiceCodes.GetAttributeSingle, targetAddress) {

                TransactionData = new byte[0]
            };
        }

        /// <summary>
        /// Builds the Get_Attribute_List payload: the count of distinct ids, then each id in
        /// ascending order, each written with FromUInt16. Example: ids {3, 1, 1} give the values 2,
        /// 1, 3.
        /// </summary>
        private byte[] CreateTransactionDataOfGetAttributeList(IEnumerable<CipAttributeMapping> attributeMappings) {

            var attributeIds = new HashSet<ushort>(attributeMappings.Select(attributeMapping => attributeMapping.AttributeId)).ToList();
            attributeIds.Sort();

            var dataList = new List<byte>();
            byte[] attributeCount = BitOperations.FromUInt16((ushort)attributeIds.Count());
            dataList.AddRange(attributeCount);

            byte[] attributeIdBytes;
            foreach (ushort id in attributeIds) {
                attributeIdBytes = BitOperations.FromUInt16(id);
                dataList.AddRange(attributeIdBytes);
            }
            return dataList.ToArray();
        }

        /// <summary>
        /// Throws FdtOperationFailedException when no parameter mapping has this id, so every
        /// caller that takes ids from requests relies on each parameter being mapped.
        /// </summary>
        private IEnumerable<CipAttributeMapping> GetAttributeMappingsOfParameter(string parameterId) {

            CipParameterMappingBase parameterMapping = _parameterMappings.FirstOrDefault(mapping => mapping.ParameterId == parameterId);
            if (parameterMapping == null) {

                var exceptionMsg = string.Format("Failed to get the parameter mapping of parameter {0}", parameterId);
                throw new FdtOperationFailedException(exceptionMsg);
            }
            return parameterMapping.AttributeMappings;
        }

        /// <summary>
        /// Lazy: _parametersCanNotBeWritten is checked when the result is enumerated, not at this
        /// call.
        /// </summary>
        private IEnumerable<ParameterWriteRequest> GetPerformableWriteRequests() {

            IEnumerable<ParameterWriteRequest> performableRequests = _writeRequests.Where(writeRequest => !_parametersCanNotBeWritten.Exists(item => item == writeRequest.ParameterId));
            return performableRequests;
        }

        /// <summary>
        /// The HashSet removes repeated ids; its enumeration order is not defined.
        /// </summary>
        private IEnumerable<string> GetParametersFromReadRequests(IEnumerable<ParameterReadRequest> requests) {

            return new HashSet<string>(requests.Select(request => request.ParameterId));
        }

        private IEnumerable<string> GetParametersFromWriteRequests(IEnumerable<ParameterWriteRequest> requests) {

            return new HashSet<string>(requests.Select(request => request.ParameterId));
        }

        /// <summary>
        /// Mirrors CreateGetAttributeRequests with the Set services and the same order of All,
        /// List, Single. Unlike the Get side, All and List carry value payloads built from the
        /// parameters. Mappings left over with no usable Set service make it throw.
        /// </summary>
        private FdtList<TransactionRequest> CreateSetAttributeRequests(ObjectAddress objectAddress, IEnumerable<CipAttributeMapping> attributeMappings) {

            var requests = new FdtList<TransactionRequest>();
            List<CipAttributeMapping> attributesToSet = attributeMappings.ToList();

            List<CipAttributeMapping> attributesForSetAllService = GetAttributeMappingsByCipSetService(attributesToSet, CipTransactionRequest.ServiceCodes.SetAttributesAll);
            // The lone-mapping shortcut leaves that mapping in attributesToSet, so it can still
            // join a Set_Attribute_List request.
            if (attributesForSetAllService.Any() && !(IsPossibleToOptimizeAsSetAttributeSingle(attributesForSetAllService))) {

                requests.Add(CreateSetAllRequest(objectAddress, attributesForSetAllService));
                attributesToSet = attributesToSet.Where(item => !attributesForSetAllService.Contains(item)).ToList();
            }

            List<CipAttributeMapping> attributesForSetListService = GetAttributeMappingsByCipSetService(attributesToSet, CipTransactionRequest.ServiceCodes.SetAttributeList);
            if (attributesForSetListService.Any() && !(IsPossibleToOptimizeAsSetAttributeSingle(attributesForSetListService))) {

                requests.Add(CreateSetListRequest(objectAddress, attributesForSetListService));
                attributesToSet = attributesToSet.Where(item => !attributesForSetListService.Contains(item)).ToList();
            }

            List<CipAttributeMapping> attributesForSetSingleService = GetAttributeMappingsByCipSetService(attributesToSet, CipTransactionRequest.ServiceCodes.SetAttributeSingle);
            if (attributesForSetSingleService.Any()) {

                requests.AddRange(CreateSetSingleRequests(objectAddress, attributesForSetSingleService));
                attributesToSet = attributesToSet.Where(item => !attributesForSetSingleService.Contains(item)).ToList();
            }

            if (attributesToSet.Any()) {

                throw new Exception("There is attribute mapping from which write transaction request cannot be created.");
            }
            return requests;
        }

        private List<CipAttributeMapping> GetAttributeMappingsByCipSetService(
            IEnumerable<CipAttributeMapping> attributeMappings, CipTransactionRequest.ServiceCodes serviceCode) {

            IEnumerable<CipAttributeMapping> attributeMappingsByService = attributeMappings.Where(attributeMapping => attributeMapping.CipSetServices.Contains(serviceCode));
            return attributeMappingsByService.ToList();
        }

        /// <summary>
        /// True only for exactly one non-null mapping that also lists SetAttributeSingle.
        /// </summary>
        private bool IsPossibleToOptimizeAsSetAttributeSingle(List<CipAttributeMapping> attributeMappings) {

            if (attributeMappings == null || !attributeMappings.Any()) {
                return false;
            }
            return attributeMappings.Count == 1 && attributeMappings[0] != null && attributeMappings[0].CipSetServices.Contains(CipTransactionRequest.ServiceCodes.SetAttributeSingle);
        }

        /// <summary>
        /// The payload is built from the attribute values of the structure, not just from the
        /// mappings passed in.
        /// </summary>
        private TransactionRequest CreateSetAllRequest(ObjectAddress objectAddress, IEnumerable<CipAttributeMapping> attributeMappings) {

            var requestId = Guid.NewGuid().ToString();

            return new CipTransactionRequest(requestId, CipTransactionRequest.ServiceCodes.SetAttributesAll, objectAddress) {

                TransactionData = CreateTransactionDataOfSetAttributesAll(objectAddress, attributeMappings)
            };
        }

        private TransactionRequest CreateSetListRequest(ObjectAddress objectAddress, IEnumerable<CipAttributeMapping> attributeMappings) {

            var requestId = Guid.NewGuid().ToString();

            return new CipTransactionRequest(requestId, CipTransactionRequest.ServiceCodes.SetAttributeList, objectAddress) {

                TransactionData = CreateTransactionDataOfSetAttributeList(objectAddress, attributeMappings)
            };
        }

        /// <summary>
        /// One request per distinct attribute id, in input order rather than sorted, using the
        /// first mapping with that id. Its payload still merges every parameter mapped to that
        /// attribute.
        /// </summary>
        private FdtList<TransactionRequest> CreateSetSingleRequests(ObjectAddress objectAddress, IEnumerable<CipAttributeMapping> attributeMappings) {

            var requests = new FdtList<TransactionRequest>();
            var alreadyCreatedAttributeIds = new List<ushort>();

            foreach (CipAttributeMapping attributeMapping in attributeMappings) {

                if (!alreadyCreatedAttributeIds.Contains(attributeMapping.AttributeId)) {

                    requests.Add(CreateSetSingleRequest(objectAddress, attributeMapping));
                    alreadyCreatedAttributeIds.Add(attributeMapping.AttributeId);
                }
            }
            return requests;
        }

        /// <summary>
        /// The target address is cloned and given the attribute id exactly as in
        /// CreateGetSingleRequest. The payload is looked up with the unchanged objectAddress, the
        /// key the mappings were grouped under.
        /// </summary>
        private TransactionRequest CreateSetSingleRequest(ObjectAddress objectAddress, CipAttributeMapping attributeMapping) {

            var requestId = Guid.NewGuid().ToString();
            ObjectAddress targetAddress = objectAddress;
            if (objectAddress.OId.Attribute == null) {

                targetAddress = objectAddress.Clone();
                targetAddress.OId.Attribute = (byte)attributeMapping.AttributeId;
            }
            return new CipTransactionRequest(requestId, CipTransactionRequest.ServiceCodes.SetAttributeSingle, targetAddress) {

                TransactionData = CreateTransactionDataOfSetAttributeSingle(objectAddress, attributeMapping)
            };
        }

        /// <summary>
        /// Concatenates the value bytes of every member in the Set_Attributes_All structure of the
        /// first mapping, in structure order. Throws FdtInvalidValueException when a member has no
        /// value, which happens when none of the passed mappings has that member's id.
        /// </summary>
        private byte[] CreateTransactionDataOfSetAttributesAll(ObjectAddress objectAddress, IEnumerable<CipAttributeMapping> attributeMappings) {

            List<CipAttributeMapping> attributeMappingList = attributeMappings.ToList();
            Dictionary<ushort, byte[]> attributeIdsAndValues = GetMapOfAttributeIdAndAttributeValue(objectAddress, attributeMappingList);

            CipAttributeMapping attributeMapping = attributeMappingList.First();
            var dataList = new List<byte>();

            foreach (CipModeling.CipAttributeTypes.CipAttribute attribute in attributeMapping.GetStructureOfSetAttributesAll()) {

                if (attributeIdsAndValues.All(item => item.Key != attribute.Id)) {

                    throw new FdtInvalidValueException("Could not get corresponding attribute value to build Set_Attributes_All request.");
                }

                byte[] attributeValue = attributeIdsAndValues[attribute.Id];
                dataList.AddRange(attributeValue);
            }
            return dataList.ToArray();
        }

        /// <summary>
        /// Builds the payload as the count of ids, then each id in ascending order followed
        /// directly by its value bytes. Example: ids 5 and 2 give count 2, id 2 and its value, then
        /// id 5 and its value.
        /// </summary>
        private byte[] CreateTransactionDataOfSetAttributeList(ObjectAddress objectAddress, IEnumerable<CipAttributeMapping> attributeMappings) {

            Dictionary<ushort, byte[]> attributeIdsAndValues = GetMapOfAttributeIdAndAttributeValue(objectAddress, attributeMappings);
            var attributeIds = new List<ushort>(attributeIdsAndValues.Keys);
            attributeIds.Sort();

            var dataList = new List<byte>();
            byte[] attributeCount = BitOperations.FromUInt16((ushort)attributeIds.Count());
            dataList.AddRange(attributeCount);

            byte[] attributeIdBytes, attributeValue;
            foreach (ushort id in attributeIds) {
                attributeIdBytes = BitOperations.FromUInt16(id);
                dataList.AddRange(attributeIdBytes);

                attributeValue = attributeIdsAndValues[id];
                dataList.AddRange(attributeValue);
            }
            return dataList.ToArray();
        }

        private byte[] CreateTransactionDataOfSetAttributeSingle(ObjectAddress objectAddress, CipAttributeMapping attributeMapping) {

            return GetOneAttributeValueBytes(objectAddress, attributeMapping);
        }

        /// <summary>
        /// When several mappings share an attribute id, the value from the first one is kept and
        /// later values are computed but dropped.
        /// </summary>
        private Dictionary<ushort, byte[]> GetMapOfAttributeIdAndAttributeValue(ObjectAddress objectAddress, IEnumerable<CipAttributeMapping> attributeMappings) {

            var attributeIdsAndValues = new Dictionary<ushort, byte[]>();
            byte[] attributeValue;

            foreach (CipAttributeMapping attributeMapping in attributeMappings) {
                attributeValue = GetOneAttributeValueBytes(objectAddress, attributeMapping);
                if (!attributeIdsAndValues.ContainsKey(attributeMapping.AttributeId)) {
                    attributeIdsAndValues.Add(attributeMapping.AttributeId, attributeValue);
                }
            }
            return attributeIdsAndValues;
        }

        /// <summary>
        /// Collects every parameter mapping that touches this attribute (same address, id and
        /// type), then builds a fixed-length or variable-length value from those parameters.
        /// </summary>
        private byte[] GetOneAttributeValueBytes(ObjectAddress objectAddress, CipAttributeMapping attributeMapping) {

            Dictionary<CipParameterMappingBase, IEnumerable<CipAttributeMapping>> mapOfParameterAndAttributes = GetMapOfParameterAndAttributes(objectAddress, attributeMapping);
            byte[] attributeValue;
            if (attributeMapping.GetCipAttribute().IsLengthFixed()) {
                attributeValue = GetFixedLengthAttributeValueBytes(attributeMapping, mapOfParameterAndAttributes);
            } else {
                attributeValue = GetVariableLengthAttributeValueBytes(attributeMapping, mapOfParameterAndAttributes);
            }
            return attributeValue;
        }

        /// <summary>
        /// Each parameter that maps the attribute becomes one entry, along with all of its mappings
        /// for that attribute, which may cover different bit ranges.
        /// </summary>
        private Dictionary<CipParameterMappingBase, IEnumerable<CipAttributeMapping>> GetMapOfParameterAndAttributes(ObjectAddress objectAddress, CipAttributeMapping attributeMapping) {

            var mapOfParameterAndAttributes = new Dictionary<CipParameterMappingBase, IEnumerable<CipAttributeMapping>>();
            List<CipAttributeMapping> attributeMappingsOfParameterMapping;
            List<CipAttributeMapping> sameAttributeMappings;

            foreach (CipParameterMappingBase parameterMapping in _parameterMappings) {
                attributeMappingsOfParameterMapping = parameterMapping.AttributeMappings;
                sameAttributeMappings = attributeMappingsOfParameterMapping.Where(item =>
                    CipTypeComparer.AreObjectAddressesEqual(item.Address, objectAddress) &&
                    item.AttributeId == attributeMapping.AttributeId &&
                    item.AttributeType == attributeMapping.AttributeType).ToList();

                if (sameAttributeMappings.Count > 0) {
                    mapOfParameterAndAttributes.Add(parameterMapping, sameAttributeMappings);
                }
            }

            return mapOfParameterAndAttributes;
        }

        /// <summary>
        /// Reads the parameter's current value from the working copy. Variable-length attributes
        /// take that value whole. Fixed-length ones cut out BitLength bits starting at the
        /// parameter's bit position for this attribute and place them at bit 0 of a buffer of the
        /// mapping's byte length.
        /// </summary>
        private byte[] GetAttributeDataInParameterValue(CipParameterMappingBase parameterMapping, CipAttributeMapping attributeMapping) {

            byte[] parameterValue = parameterMapping.GetValue(_workingCopy.ParameterAccess);

            if (!attributeMapping.GetCipAttribute().IsLengthFixed()) {
                return parameterValue;
            }
            int attributeBitPosition = parameterMapping.GetBitPositionOfAttribute(attributeMapping);
            // Example: a parameter value of 32 bits accepts position 24 with length 8, but
            // position 28 with length 8 reaches bit 36 and throws.
            if (!IsValidAttributeDataInParameterValue(attributeBitPosition, attributeMapping.BitLength, parameterValue.Length * CipConstants.BitLengthOfOneByte)) {

                throw new FdtInvalidValueException("Invalid attribute value found.");
            }
            var attributeValue = new byte[attributeMapping.GetByteLength()];

            BitOperations.InsertByteData(parameterValue, attributeValue, attributeBitPosition, 0, attributeMapping.BitLength);

            return attributeValue;
        }

        /// <summary>
        /// Sizes the buffer to the whole attribute, copies in any preread device value, then
        /// overlays each parameter's bits. The order matters: parameter values must land after the
        /// preread copy so they win, while bits no parameter owns keep the device value, or stay
        /// zero when nothing was preread.
        /// </summary>
        private byte[] GetFixedLengthAttributeValueBytes(CipAttributeMapping attributeMapping,
                Dictionary<CipParameterMappingBase, IEnumerable<CipAttributeMapping>> mapOfParameterAndAttributes) {

            var attributeValue = new byte[attributeMapping.GetCipAttributeByteLength()];

            TryFillWithPrereadAttributeValue(attributeValue, attributeMapping);
            FillAttributeValueWithParameterValue(attributeValue, mapOfParameterAndAttributes);

            return attributeValue;
        }

        /// <summary>
        /// Matches by address, id and type rather than by equality, because the preread entry may
        /// be a separately built whole-attribute mapping. A stored value shorter than the
        /// attribute's byte length makes Array.Copy throw.
        /// </summary>
        private void TryFillWithPrereadAttributeValue(byte[] attributeValue, CipAttributeMapping attributeMapping) {

            CipAttributeMapping attributeMappingToPreread = _attributesToPreread.Find(item => CipTypeComparer.AreObjectAddressesEqual(item.Address, attributeMapping.Address) &&
                                                                                       item.AttributeId == attributeMapping.AttributeId &&
                                                                                       item.AttributeType == attributeMapping.AttributeType);
            if (attributeMappingToPreread == null) {
                return;
            }
            byte[] prereadAttributeValue;
            _prereadAttributesValue.TryGetValue(attributeMappingToPreread, out prereadAttributeValue);
            if (prereadAttributeValue != null) {

                Array.Copy(prereadAttributeValue, attributeValue, attributeMapping.GetCipAttributeByteLength());
            }
        }

        /// <summary>
        /// Each mapping's extracted bits are written from bit 0 of the data into the attribute
        /// buffer at the mapping's BitPosition.
        /// </summary>
        private void FillAttributeValueWithParameterValue(byte[] attributeValue, Dictionary<CipParameterMappingBase, IEnumerable<CipAttributeMapping>> mapOfParameterAndAttributes) {

            CipParameterMappingBase parameterMapping;
            IEnumerable<CipAttributeMapping> attributeMappings;
            byte[] data;
            foreach (KeyValuePair<CipParameterMappingBase, IEnumerable<CipAttributeMapping>> kvp in mapOfParameterAndAttributes) {
                parameterMapping = kvp.Key;
                attributeMappings = kvp.Value;
                foreach (CipAttributeMapping attributeMapping in attributeMappings) {
                    data = GetAttributeDataInParameterValue(parameterMapping, attributeMapping);
                    BitOperations.InsertByteData(data, attributeValue, 0, attributeMapping.BitPosition, attributeMapping.BitLength);
                }
            }
        }

        /// <summary>
        /// STRINGI values combine every parameter mapped to the attribute. Any other
        /// variable-length type takes the complete value of the first parameter entry in the map.
        /// </summary>
        private byte[] GetVariableLengthAttributeValueBytes(CipAttributeMapping attributeMapping,
                Dictionary<CipParameterMappingBase, IEnumerable<CipAttributeMapping>> mapOfParameterAndAttributes) {

            byte[] attributeValue;
            CipModeling.CipAttributeTypes.CipAttribute cipAttribute = attributeMapping.GetCipAttribute();

            if (cipAttribute.DataType == CipModeling.CipAttributeDataType.STRINGI) {

                attributeValue = GetCipStringIAttributeValueBytes(mapOfParameterAndAttributes);

            } else {

                CipParameterMappingBase parameterMapping = mapOfParameterAndAttributes.First().Key;

                attributeValue = GetAttributeDataInParameterValue(parameterMapping, attributeMapping);
            }

            return attributeValue;
        }

        /// <summary>
        /// Writes a leading byte with the number of parameters, then each parameter's complete
        /// value in turn. Example: two parameters give the byte 2, then the first parameter's
        /// bytes, then the second's. The byte cast wraps counts above 255.
        /// </summary>
        private byte[] GetCipStringIAttributeValueBytes(Dictionary<CipParameterMappingBase, IEnumerable<CipAttributeMapping>> mapOfParameterAndAttributes) {

            var cipStringIBytes = new List<byte>();

            cipStringIBytes.Add((byte)mapOfParameterAndAttributes.Keys.Count);

            CipParameterMappingBase parameterMapping;
            List<CipAttributeMapping> attributeMappingsOfParameter;
            byte[] cipStringBytes;
            foreach (KeyValuePair<CipParameterMappingBase, IEnumerable<CipAttributeMapping>> mapping in mapOfParameterAndAttributes) {

                parameterMapping = mapping.Key;
                attributeMappingsOfParameter = mapping.Value.ToList();
                // Each parameter may map this STRINGI attribute exactly once; otherwise it throws.
                if (attributeMappingsOfParameter.Count() != 1) {

                    throw new Exception("There should be only one attribute mapping specified for STRINGI type attribute in the parameter mapping.");
                }
                cipStringBytes = GetAttributeDataInParameterValue(parameterMapping, attributeMappingsOfParameter.First());
                cipStringIBytes.AddRange(cipStringBytes);
            }
            return cipStringIBytes.ToArray();
        }

        /// <summary>
        /// Accepts a start bit from 0 up to, but not including, the parameter's bit length, and a
        /// range that ends no later than that length.
        /// </summary>
        private bool IsValidAttributeDataInParameterValue(int attributeBitPosition, int attributeBitLength, int parameterValueBitLength) {

            return !(attributeBitPosition < 0) &&
                   !(attributeBitPosition >= parameterValueBitLength) &&
                   !(attributeBitPosition + attributeBitLength > parameterValueBitLength);
        }
    }
}
