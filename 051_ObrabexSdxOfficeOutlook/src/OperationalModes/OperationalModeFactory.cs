/*
 * Picks the operational mode once from registry settings: gateway mode with its dialog, DLP and
 * completion services, or full mode with only the base dependencies. It also reports whether large
 * file transfer is available for the current mode.
 */
#region Using directives
using Obrabex.ControlLibraries.UserDialogs.Activities;
using Obrabex.ControlLibraries.UserDialogs.Factories;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem.Completors;
using Obrabex.Sdx.Office.Outlook.SecureMail.Handlers;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
using Obrabex.Sdx.PackageProcessor;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using GalaSoft.MvvmLight.Messaging;
using Optional;
#endregion

namespace Obrabex.Sdx.Office.Outlook.OperationalModes
{
    internal static class OperationalModeFactory
    {
        public static IOperationalMode Create(ISdxItemWrapperFactory wrapperFactory,
            IMessenger messenger,
            IPolicyProvider policyProvider,
            IEsiSession session,
            IDemCompletionBuilder demCompletionBuilder,
            IControlService controlService,
            IDialogMessageCoordinator dialogMessageCoordinator,
            IDialogLifetimeController dialogLifetimeController,
            IDlpMessageCoordinator dlpMessageCoordinator,
            Common.Diagnostics.ITraceSource<AddinEventIds> tracer)
        {
            // A non-empty gateway address or any nonzero ForceGatewayMode selects gateway mode;
            // for example, ForceGatewayMode 2 with no address still selects it.
            if (!Registry.GatewayAddress.IsNullOrEmpty() || Registry.ForceGatewayMode != 0)
            {
                return new GatewayOperationalMode(wrapperFactory, messenger, policyProvider, session, demCompletionBuilder, controlService,dialogMessageCoordinator,dialogLifetimeController,dlpMessageCoordinator,tracer);
            }

            return new FullOperationalMode(wrapperFactory, messenger, policyProvider, session);
        }

        public static bool SupportsLargeFileTransfer()
        {
            // Large file transfer is unavailable only when the active mode is gateway and
            // ForceGatewayMode is exactly 1; gateway mode with value 0 or 2 still supports it.
            if (Globals.SwitchAddin.OperationalMode is GatewayOperationalMode && Registry.ForceGatewayMode == 1)
                return false;

            return true;
        }
    }
}
