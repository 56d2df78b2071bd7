/*
 * Resolves DEM selection parameters to DEM information. The active DEM provider produces an
 * outcome, and a resolve handler processes it. The handler is given the same parameters before the
 * outcome is matched to its OnSuccess or OnException callback. The result is then read back from
 * the handler's interaction result, so the handler carries state across these steps.
 */
using Obrabex.Libraries.DemProcessor.Handlers;
using Obrabex.Libraries.DemProcessor.Services;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interactions;
#pragma warning disable CS8602, CS8603

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    internal sealed class OutlookDemResolver
    {
        private readonly IResolveDemHandler _resolveDemHandler;
        private readonly IActiveDemProvider _activeDemProvider;

        public OutlookDemResolver(IActiveDemProvider activeDemProvider, IResolveDemHandler resolveDemHandler)
        {
            _activeDemProvider = activeDemProvider;
            _resolveDemHandler = resolveDemHandler;
        }

        /// <summary>
        /// Resolves the DEM asked in the parameters.
        /// </summary>
        public DemInfo Resolve(DEMSelectionParameters parameters)
        {
            return ResolveParameters(parameters);
        }

        /// <summary>
        /// Resolves the dem matching the input parameters
        /// </summary>
        private DemInfo ResolveParameters(DEMSelectionParameters parameters)
        {
            var configEvent = _activeDemProvider.Resolve(parameters);

            // Configuring must come before Match so the callbacks see the parameters being
            // resolved.
            _resolveDemHandler.ConfigureDemParameters(parameters);
            configEvent.Match(_resolveDemHandler.OnSuccess, _resolveDemHandler.OnException);

            // A handler that does not implement IHandleInteraction yields null.
            return (_resolveDemHandler as IHandleInteraction)?.InteractionResult.DemInfo;
        }
    }
}
#pragma warning restore CS8602, CS8603
