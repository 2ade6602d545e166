/*
 * Models a CIP formal structure attribute as an ordered list of member attributes, each of which
 * may be elementary, an array or another structure. Its value bytes are the members' value bytes
 * joined in list order. Its definition bytes are a type code, a one-byte length and then the
 * members' definitions. DecodeAttributeInfo rebuilds the member list from a definition, picking
 * each member's class from its leading type code. So either it or a constructor that takes members
 * must come before DecodeAttributeValue, which can only fill in members that already exist. Both
 * decoders report how many bytes they used, so an enclosing structure can step past them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zallanex.CIPLibrary.Communication.Cip;
using Zallanex.CIPLibrary.Communication.Cip.Util;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes
{
    public class CipStructureAttribute : CipAttribute
    {
        /// <summary>
        /// Bytes that come before the member definitions: one for the type code and one for the
        /// length byte itself. The stored length therefore counts only the member definition bytes.
        /// </summary>
        private const int LengthOfFormalStructureAndStructureDefinitionLength = 2;

        private List<CipAttribute> _members;

        internal CipStructureAttribute()
        {
            DataType = CipAttributeDataType.FormalStructure;
            _members = new List<CipAttribute>();
        }

        public CipStructureAttribute(UInt16 id, CipAttributeType type, CipAttributeAccessRule accessRule,
                                     IEnumerable<CipAttribute> members)
            :this()
        {
            Id = id;
            Type = type;
            AccessRule = accessRule;
            // ToList copies the sequence into a new list, so later changes to the caller's
            // collection do not alter the members, although the member objects themselves are
            // shared.
            _members = members.ToList();
        }
        public CipStructureAttribute(IEnumerable<CipAttribute> members)
            :this()
        {
            _members = members.ToList();
        }

        public IEnumerable<CipAttribute> Members { get { return _members; } }

        public override bool IsLengthFixed()
        {
            // An empty structure counts as fixed, since All returns true when there are no
            // members, and its length is then 0.
            return _members.All(item => item.IsLengthFixed());
        }
        public override UInt32 GetByteLength()
        {
            if (!IsLengthFixed()) {
                throw new Exception("The attribute length is not fixed.");
            }
            // For example, a UINT member and a DINT member give 2 + 4 = 6 bytes.
            return (UInt32)_members.Sum(item => item.GetByteLength());
        }
        public override byte[] EncodeAttributeValue()
        {
            List<byte> attributeData = new List<byte>();

            // Structure Members
            foreach (CipAttribute item in _members) {
                attributeData.AddRange(item.EncodeAttributeValue());
            }
            return attributeData.ToArray();
        }
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            int binaryDataIndex = 0;

            // Structure Members
            byte[] remainingBinaryData;
            int itemConsumedByteCount;
            foreach (CipAttribute item in _members) {
                // Each member gets a fresh copy that starts at its own first byte, because member
                // decoders read from offset 0. With no members nothing is read and the consumed
                // count is 0.
                remainingBinaryData = binaryData.ToList().GetRange(
                    binaryDataIndex, binaryData.Length - binaryDataIndex).ToArray();
                item.DecodeAttributeValue(remainingBinaryData, out itemConsumedByteCount);
                binaryDataIndex += itemConsumedByteCount;
            }

            consumedByteCount = binaryDataIndex;
        }

        public override byte[] EncodeAttributeInfo()
        {
            List<byte> attributeData = new List<byte>();

            // Formal description of the data type
            attributeData.Add((byte)CipAttributeDataType.FormalStructure);

            // Length of structure definition
            attributeData.Add(0);

            // List of attribute definitions
            foreach (CipAttribute item in Members) {
                attributeData.AddRange(item.EncodeAttributeInfo());
            }

            // Length of structure definition
            attributeData[1] = (byte)(attributeData.Count() - LengthOfFormalStructureAndStructureDefinitionLength);

            // The placeholder at index 1 now holds the total minus the two header bytes, and the
            // cast keeps only the low 8 bits of that count. For example, members whose definitions
            // take 3 and 4 bytes give a 9-byte array with 7 at index 1.
            return attributeData.ToArray();
        }
        public override void DecodeAttributeInfo(byte[] binaryData, out int consumedByteCount)
        {
            int binaryDataIndex = 0;

            // Formal description of the data type
            CipAttributeDataType dataType = (CipAttributeDataType)binaryData[binaryDataIndex];
            binaryDataIndex += sizeof(CipAttributeDataType);
            CheckDataType(dataType);

            // Length of structure definition
            byte structureDefinitionLength = binaryData[binaryDataIndex];
            binaryDataIndex += sizeof(byte);

            // List of attribute definitions
            List<CipAttribute> members = new List<CipAttribute>();
            byte[] remainingBinaryData = binaryData.ToList().GetRange(
                binaryDataIndex, binaryData.Length - binaryDataIndex).ToArray();
            // Stops once the declared length is used up, or at the end of the buffer if the length
            // byte claims more than was supplied. With a length of 7 the loop ends when the index
            // reaches 9.
            while (binaryDataIndex < LengthOfFormalStructureAndStructureDefinitionLength + structureDefinitionLength
                    && binaryDataIndex < binaryData.Length) {
                CipAttribute item;
                switch ((CipAttributeDataType)binaryData[binaryDataIndex]) {
                    case (CipAttributeDataType.FormalStructure): {
                            item = new CipStructureAttribute();
                            break;
                        }
                    case (CipAttributeDataType.FormalArray): {
                            item = new CipArrayAttribute();
                            break;
                        }
                    default: {
                            item = CipElementaryAttribute.CreateAttribute((CipAttributeDataType)binaryData[binaryDataIndex]);
                            break;
                        }
                }
                int itemConsumedByteCount;
                item.DecodeAttributeInfo(remainingBinaryData, out itemConsumedByteCount);
                members.Add(item);
                binaryDataIndex += itemConsumedByteCount;
                remainingBinaryData = binaryData.ToList().GetRange(
                    binaryDataIndex, binaryData.Length - binaryDataIndex).ToArray();
            }

            consumedByteCount = binaryDataIndex;
            // The new members are swapped in only after the whole list decodes, so an exception
            // from a member leaves the old members in place.
            _members = members;
        }

        public override object Clone()
        {
            CipStructureAttribute clone = new CipStructureAttribute();

            clone.Id = Id;
            clone.Type = Type;
            clone.AccessRule = AccessRule;
            foreach (CipAttribute item in Members) {
                // Each member is cloned deeply, and a null member stays null in the copy.
                CipAttribute itemClone = (item != null) ? (CipAttribute)item.Clone() : null;
                clone._members.Add(itemClone);
            }

            return clone;
        }

        protected static void CheckDataType(CipAttributeDataType dataType)
        {
            if (dataType != CipAttributeDataType.FormalStructure) {
                string exceptionMessage = string.Format("The specified CIP data type ({0}) is not Formal Structure.",
                    dataType);
                throw new Fdt.FdtInvalidValueException(exceptionMessage);
            }
        }
    }
}
