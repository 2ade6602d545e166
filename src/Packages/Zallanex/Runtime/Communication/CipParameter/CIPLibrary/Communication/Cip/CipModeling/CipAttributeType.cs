namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling
{
    #region Public Enum
    /// <summary>
    /// Attribute type.
    /// </summary>
    public enum CipAttributeType : byte
    {
        /// <summary>
        /// Defines a class attribute type.
        /// </summary>
        ClassAttribute = 0,

        /// <summary>
        /// Defines an instance attribute type.
        /// </summary>
        InstanceAttribute = 1
    }
    #endregion
}
