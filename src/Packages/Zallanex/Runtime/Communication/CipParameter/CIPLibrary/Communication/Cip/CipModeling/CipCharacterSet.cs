/*
 * Character set codes stored as a ushort; the values are not contiguous (4 to 12, then 1000 and
 * 1001), so casting an arbitrary number can give a value with no named member.
 */
namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling
{
    #region Public Enum
    /// <summary>
    /// Character set
    /// </summary>
    public enum CipCharacterSet : ushort
    {
        ISO_8859_1_1987 = 4,
        ISO_8859_2_1987 = 5,
        ISO_8859_3_1988 = 6,
        ISO_8859_4_1988 = 7,
        ISO_8859_5_1988 = 8,
        ISO_8859_6_1987 = 9,
        ISO_8859_7_1987 = 10,
        ISO_8859_8_1989 = 11,
        ISO_8859_9_1989 = 12,
        ISO_10646_UCS_2 = 1000,
        ISO_10646_UCS_4 = 1001
    }
    #endregion
}
