namespace Zallanex.CIPLibrary.Communication.Cip.Util
{
    using System;
    using System.Linq;

    using Fdt.Cip;

    /// <summary>
    /// Helper class designed for comparission of different Cip model types.
    /// </summary>
    public static class CipTypeComparer
    {
        /// <summary>
        /// Determines whether the given <see cref="ObjectAddress" /> instances are equal. OIds, EPaths and Symbolic addresses
        /// are verified.
        /// </summary>
        /// <param name="address1">The address1.</param>
        /// <param name="address2">The address2.</param>
        /// <returns>
        ///   <c>true</c> if [is sequence equal] [the specified address1]; otherwise, <c>false</c>.
        /// </returns>
        public static bool AreObjectAddressesEqual(ObjectAddress address1, ObjectAddress address2)
        {
            // If both are identical, they are also equal
            if (ReferenceEquals(address1, address2))
            {
                return true;
            }

            // If both are null, they equal
            if (address1 == null && address2 == null)
            {
                return true;
            }

            // If one is null but the other isn't, they aren't equal
            if (address1 == null || address2 == null)
            {
                return false;
            }

            // All values may be compared directly, EPath is special
            bool result = false;

            // An OId match needs class, instance and attribute all equal. Any one matching form,
            // whether OId, symbolic or EPath, is enough for equality.
            if (address1.OId != null && address2.OId != null
                 && address1.OId.Class == address2.OId.Class
                 && address1.OId.Instance == address2.OId.Instance
                 && address1.OId.Attribute == address2.OId.Attribute)
            {
                result = true;
            }

            // This is tried only when the OIds did not match, and it compares with ==.
            if (!result && address1.SymbolicAddress != null && address2.SymbolicAddress != null
                 && address1.SymbolicAddress == address2.SymbolicAddress)
            {
                result = true;
            }

            // EPaths are compared only when their lengths agree. Two empty EPaths count as equal,
            // because no differing element exists.
            if (!result && address1.EPath != null && address2.EPath != null && address1.EPath.Length == address2.EPath.Length)
            {
                result = !address1.EPath.Where((item, i) => item != address2.EPath[i]).Any();
            }

            return result;
        }

        /// <summary>
        /// Determines whether [are object addresses equal by class id and instance id] [the specified address1].
        /// </summary>
        /// <param name="address1">The address1.</param>
        /// <param name="address2">The address2.</param>
        /// <returns>
        /// <c>true</c> if [are object addresses equal by class id and instance id] [the specified address1]; otherwise, <c>false</c>.
        /// </returns>
        public static bool AreObjectAddressesEqualByClassIdAndInstanceId(ObjectAddress address1, ObjectAddress address2)
        {
            // If any of the addresses are null, return false
            if (address1 == null || address2 == null)
            {
                // Unlike AreObjectAddressesEqual, two null addresses give false here.
                return false;
            }

            // regular compare of the addresses ALready compares also by Class and Instance.
            if (AreObjectAddressesEqual(address1, address2))
            {
                return true;
            }

            // In case no attribute exist:
            bool result = false;
            // The attribute is ignored here. For example, class 1 instance 1 attribute 3 equals
            // class 1 instance 1 attribute 7.
            if (address1.OId != null && address2.OId != null 
                && address1.OId.Class == address2.OId.Class
                && address1.OId.Instance == address2.OId.Instance)
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Checks if the returned service code is according to the CIP specification.
        /// </summary>
        /// <param name="replyServiceCode">The reply service code.</param>
        /// <param name="requestServiceCode">The request service code.</param>
        /// <returns>
        ///   <c>true</c> if replyservice code is valid; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsReplyServiceCode(byte replyServiceCode, byte requestServiceCode)
        {
            // Return Codes are the Service Code with a bit (128) toggled. Then the status code follow.
            return replyServiceCode == requestServiceCode + 0x80;
        }

        /// <summary>
        /// Determines whether status value of the attribute represents a success state.
        /// </summary>
        /// <param name="attributeStatus">The attribute status.</param>
        /// <returns>
        ///   <c>true</c> if attribute status is ok; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsAttributeStatusSuccess(ushort attributeStatus)
        {
            // Only 0 counts as success. Every other status value, including nonzero extended
            // codes, is treated as failure.
            return attributeStatus == 0;
        }
    }
}
