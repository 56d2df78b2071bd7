namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

    using Microsoft.Office.Interop.Outlook;

    /// <summary>
    /// Not an immutable class because it does contain content but
    /// no ability to react to the content being changed.
    /// 
    /// Class to stuff all bits of information that changes based on DEM selection.
    /// </summary>
    internal sealed class DemInfo
    {
        public DataExchangeMechanism Mechanism;
        public ActiveDEMInfo ActiveDemInfo;

        public bool WizardWasShown;

        /// <summary>
        /// WizardWasShown starts false and is set later by callers.
        /// </summary>
        public DemInfo(ActiveDEMInfo demInfo, DataExchangeMechanism mechanism)
        {
            Mechanism = mechanism;
            ActiveDemInfo = demInfo;
        }
    }
}
