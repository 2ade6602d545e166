using System;
using System.Linq;
using System.Collections.Generic;

namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling.CipAttributeTypes
{
    /// <summary>
    /// Modeling a attribute in the form of the object instance attribute, class attribute and EDS file.
    /// </summary>
    public class CipArrayAttribute : CipAttribute
    {
        /// <summary>
        /// The length byte at index 1 counts everything after the type byte and itself. For
        /// example, a 3-byte element description gives 11 bytes in total, so the stored length is
        /// 9.
        /// </summary>
        private const int LengthOfFormalArrayAndArrayDefinitionLength = 2;

        /// <summary>
        /// Initializes a new instance of the <see cref="CipArrayAttribute" /> class.
        /// </summary>
        public CipArrayAttribute()
        {
            // The other constructors chain here first and then overwrite these defaults.
            DataType = CipAttributeDataType.FormalArray;
            Id = 0;
            Type = CipAttributeType.ClassAttribute;
            AccessRule = CipAttributeAccessRule.Get;
            ElementCount = 0;
            ElementType = null;
            Elements = new CipAttribute[ElementCount];
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CipArrayAttribute" /> class.
        /// </summary>
        public CipArrayAttribute(ushort id, CipAttributeType type, CipAttributeAccessRule accessRule, byte elementCount, CipAttribute elementType)
            : this()
        {
            Id = id;
            Type = type;
            AccessRule = accessRule;
            ElementCount = elementCount;
            ElementType = elementType;
            Elements = new CipAttribute[ElementCount];
            // When elementCount is above zero, elementType must not be null, because BuildElements
            // clones it for each slot.
            BuildElements();    // Create Elements
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CipArrayAttribute" /> class.
        /// </summary>
        public CipArrayAttribute(byte elementCount, CipAttribute elementType)
            : this()
        {
            ElementCount = elementCount;
            ElementType = elementType;
            Elements = new CipAttribute[ElementCount];
            BuildElements();    // Create Elements
        }

        #region Properties
        /// <summary>
        /// Gets the number of elements.
        /// </summary>
        public byte ElementCount { get; private set; }

        /// <summary>
        /// Gets the instance of type of element.
        /// </summary>
        public CipAttribute ElementType { get; private set; }

        /// <summary>
        /// Gets the elements of CipArrayAttribute.
        /// </summary>
        public CipAttribute[] Elements { get; private set; }
        #endregion

        #region Methods
        #region CipAttribute Members
        /// <summary>
        /// Check whether attribute length is fixed.
        /// </summary>
        /// <returns><c>true</c> when the length of attribute value is fixed, otherwise <c>false</c>.</returns>
        public override bool IsLengthFixed()
        {
            return ElementType.IsLengthFixed();
        }

        /// <summary>
        /// Get the length in bytes of the attribute value.
        /// </summary>
        /// <returns>Length of the attribute value.</returns>
        /// <exception cref="System.Exception">The attribute length is not fixed.</exception>
        public override uint GetByteLength()
        {
            // A single element size times the count only holds when every element has the same
            // length.
            if (!IsLengthFixed())
            {
                throw new Exception("The attribute length is not fixed.");
            }

            // For example, a 4-byte element with a count of 10 gives 40 bytes.
            return ElementType.GetByteLength() * ElementCount;
        }

        /// <summary>
        /// Encode data value of attribute as binary data.
        /// </summary>
        /// <returns>Binary data which is encoded from attribute data value.</returns>
        public override byte[] EncodeAttributeValue()
        {
            var binaryData = new List<byte>();

            for (int i = 0; i < ElementCount; i++)
            {
                // Elements are concatenated in index order with no count or separator. Decoding
                // relies on each element's consumed byte count to find the next one.
                binaryData.AddRange(Elements[i].EncodeAttributeValue());
            }

            return binaryData.ToArray();
        }

        /// <summary>
        /// Decode binary data as data value of attribute.
        /// </summary>
        /// <param name="binaryData">Binary data which will be decoded as attribute data value.</param>
        /// <param name="consumedByteCount">Length in bytes of the decoded data.</param>
        public override void DecodeAttributeValue(byte[] binaryData, out int consumedByteCount)
        {
            int offset = 0;

            for (int i = 0; i < ElementCount; i++)
            {
                // Each element gets all bytes from the current offset onward and reports how many
                // it used. Elements of variable length can therefore follow each other.
                byte[] fractionData = binaryData.ToList().GetRange(offset, binaryData.Length - offset).ToArray();
                Elements[i].DecodeAttributeValue(fractionData, out consumedByteCount);
                offset += consumedByteCount;
            }

            // This replaces the last element's count with the total. With no elements it is 0.
            consumedByteCount = offset;
        }

        /// <summary>
        /// Encode the informaion of attribute as binary data.
        /// </summary>
        /// <returns> Encoded binary data of the informaion of attribute.</returns>
        /// <remarks>
        /// refer to Data Sheet:
        /// <table>
        /// <tr><th>Operation</th><th>Service code</th><th>Object Specifier</th><th>Request Data</th><th>Reponse Data</th></tr>
        /// <tr><td>Get Attribute Single</td><td >0x0E</td><td>Class/Instance</td><td>-</td>
        /// <td>Service Reply data: (Refer to Data type encoding)
        /// <table>
        /// <tr><th>Service Reply Data</th></tr>
        /// <tr><td>Attribute Data</td></tr>
        /// </table>
        /// </td></tr>
        /// </table>
        /// </remarks>
        public override byte[] EncodeAttributeInfo()
        {
            List<byte> binaryData = new List<byte>();

            binaryData.Add((byte)CipAttributeDataType.FormalArray);    // data type of attribute: It is 0xa3 for array of structure
            binaryData.Add(0x00);          // length of attribute information will be encoded later.
            binaryData.Add(0x80);
            binaryData.Add(0x01);          // the number of the hexadecimal length data which will be added following.
            binaryData.Add(0x00);          // the length of the below hexadecimal data

            // Add requested array data segment.
            binaryData.Add(0x81);
            binaryData.Add(0x01);
            // DecodeAttributeInfo adds one back. With a count of 0 this wraps to 0xFF.
            binaryData.Add((byte)(ElementCount - 1));   // item count stored in array
            binaryData.AddRange(ElementType.EncodeAttributeInfo());

            // Replace encoded informaion length with correct information length. For indexes refer to EDS file.
            binaryData[1] = (byte)(binaryData.Count - LengthOfFormalArrayAndArrayDefinitionLength);

            return binaryData.ToArray();
        }

        /// <summary>
        /// Decode the information of attribute from binary data which is encoded from EDS file.
        /// </summary>
        /// <param name="binaryData">Binary data which will be decoded as the informaion of attribute.</param>
        /// <param name="consumedByteCount">Length in bytes of the decoded data.</param>
        public override void DecodeAttributeInfo(byte[] binaryData, out int consumedByteCount)
        {
            int offset = 0;

            // data type of attribute.
            CipAttributeDataType dataType = (CipAttributeDataType)binaryData[offset++];
            // A wrong type byte throws before any header byte is read.
            CheckDataType(dataType);

            // These six bytes skip the length byte and the fixed array header (0x80 0x01 0x00 0x81
            // 0x01) written by EncodeAttributeInfo, so offset 7 lands on the stored count.
            offset += 6;        // array definition header will be bypassed.

            // The stored count is one less than the real count. Byte arithmetic wraps, so a count
            // of 0 is encoded as 0xFF and decodes back to 0.
            byte elementCount = (byte)(binaryData[offset] + 1);
            offset += 1;        // element count will be bypassed.

            // data type of the element instance.
            CipAttributeDataType elementDataType = (CipAttributeDataType)binaryData[offset];

            // element attributes
            byte[] elementAttribute = binaryData.ToList().GetRange(offset, binaryData.Length - offset).ToArray();
            CipAttribute element;

            // The slice starts at the element's own type byte, not after it, because each
            // element's DecodeAttributeInfo reads and checks its type first. A nested structure or
            // array is decoded recursively.
            if (elementDataType == CipAttributeDataType.FormalStructure)
            {
                element = new CipStructureAttribute();
            }
            else if (elementDataType == CipAttributeDataType.FormalArray)
            {
                element = new CipArrayAttribute();
            }
            else
            {
                element = CipElementaryAttribute.CreateAttribute(elementDataType);
            }

            // decode the array element's information according to index.
            int elementConsumedByteCount;
            element.DecodeAttributeInfo(elementAttribute, out elementConsumedByteCount);
            offset += elementConsumedByteCount;

            // This is the 8 bytes of type, header and count plus whatever the element description
            // consumed.
            consumedByteCount = offset;

            // update the attributes
            ElementCount = elementCount;
            ElementType = element;
            Elements = new CipAttribute[ElementCount];
            // Each element is a separate clone of ElementType, so decoding values into one element
            // does not go through a shared instance.
            BuildElements();    // Create Elements
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>A new object that is a copy of this instance.</returns>
        public override object Clone()
        {
            var newInstance = new CipArrayAttribute();

            // Basic information attribures.
            newInstance.Id = Id;
            newInstance.Type = Type;
            newInstance.AccessRule = AccessRule;

            // CipFormalarray information attribures.
            newInstance.ElementCount = ElementCount;

            // The parameterless constructor leaves ElementType null, so the copy must tolerate it.
            if (ElementType != null)
            {
                newInstance.ElementType = (CipAttribute)ElementType.Clone();
            }
            else
            {
                newInstance.ElementType = null;
            }

            // Deep copy the array attribures
            newInstance.Elements = new CipAttribute[newInstance.ElementCount];

            // Elements are cloned one by one rather than rebuilt from ElementType, so values
            // already decoded into them carry over to the copy.
            for (int i = 0; i < newInstance.ElementCount; i++)
            {
                if (Elements[i] != null)
                {
                    newInstance.Elements[i] = (CipAttribute)Elements[i].Clone();
                }
                else
                {
                    newInstance.Elements[i] = null;
                }
            }

            return newInstance;
        }
        #endregion

        private static void CheckDataType(CipAttributeDataType dataType)
        {
            if (dataType != CipAttributeDataType.FormalArray)
            {
                string strStatus = string.Format("The specified CIP data type ({0}) is not Formal Array.", dataType);
                throw new Fdt.FdtInvalidValueException(strStatus);
            }
        }

        private void BuildElements()
        {
            for (int i = 0; i < Elements.Length; i++)
            {
                Elements[i] = (CipAttribute)ElementType.Clone();
            }
        }
        #endregion
    }
}
