/*
 * Sizes of fixed message fields: attribute count, attribute id and attribute status each take two
 * bytes, and a byte holds eight bits.
 */
namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling
{
    public static class CipConstants
    {
        #region public field

        public const int BitLengthOfOneByte = 8;

        public const uint ByteLengthOfAttributeCount = 2;
        public const uint ByteLengthOfAttributeId = 2;
        public const uint ByteLengthOfAttributeStatus = 2;
        #endregion public field
    }
}
