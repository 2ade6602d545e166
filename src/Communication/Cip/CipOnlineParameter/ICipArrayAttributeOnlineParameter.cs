namespace Zallanex.CIPLibrary.Communication.Cip.CipOnlineParameter
{
    using MmSoftware.DtmManager.Parameter.Interfaces.Base;

    /// <summary>
    /// A CIP array online parameter, as the bus mapping reads and writes it.
    /// </summary>
    public interface ICipArrayAttributeOnlineParameter : IValueProperties, IOnlineProperties
    {
    }
}
