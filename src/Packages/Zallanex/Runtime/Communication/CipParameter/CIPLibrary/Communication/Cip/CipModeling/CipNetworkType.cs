namespace Zallanex.CIPLibrary.Communication.Cip.CipModeling
{
    #region Public Enum

    /// <summary>
    /// The CIP protocol(s) which device supported.
    /// </summary>
    public enum CipNetworkType : byte
    {
        /// <summary>
        /// Byte-backed codes 0 to 3. DeviceNet is 0, so it is also the enum's default value.
        /// </summary>
        DeviceNet = 0x00,
        EtherNetIP = 0x01,
        ControlNet = 0x02,
        CompoNet = 0x03
    }

    #endregion Public Enum
}
