/*
 * Three access rules stored in one byte; the values are not flags, so Get OR Set gives Set, not
 * GetSet.
 */
namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling
{
    #region Public Enum

    /// <summary>
    /// Attribute access rule.
    /// </summary>
    public enum CipAttributeAccessRule : byte
    {
        Get = 0,
        Set = 1,
        GetSet = 2
    }
    #endregion
}
