/*
 * Builds an online type context that, on construction, registers both the CIP structure and the
 * CIP array online parameter types with the base OnlineTypeContext.
 */
namespace Zallanex.CIPLibrary.Communication.Cip.CipOnlineParameter
{
    using MmSoftware.DtmManager.Parameter;

    public class CipOnlineTypeContext : OnlineTypeContext
    {
        #region public methods

        /// <summary>
        /// Register the Cip type context
        /// </summary>
        public CipOnlineTypeContext()
        {
            this.RegisterParameterType(typeof(CipStructureOnlineParameter));
            this.RegisterParameterType(typeof(CipArrayOnlineParameter));
        }

        #endregion public methods
    }
}
