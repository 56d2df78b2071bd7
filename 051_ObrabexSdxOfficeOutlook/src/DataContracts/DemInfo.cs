/*
 * Pairs a data exchange mechanism with its active DEM info and a flag for whether the wizard was
 * shown. MatchesType gives a predicate that compares a DEM type with the mechanism's type.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using System;

namespace Obrabex.Sdx.Office.Outlook.DataContracts
{
    internal sealed class DemInfo
    {
        public DataExchangeMechanism Mechanism;
        public ActiveDEMInfo ActiveDemInfo;

        public bool WizardWasShown;

        public Predicate<DEMType> MatchesType()
        {
            // The lambda reads Mechanism on each call, so if the field is reassigned later, the
            // predicate matches the new mechanism's type.
            return ( demType ) => demType == Mechanism.Type;
        }

        public DemInfo( ActiveDEMInfo demInfo, DataExchangeMechanism mechanism )
        {
            Mechanism = mechanism;
            ActiveDemInfo = demInfo;
        }
    }
}
