using Autofac;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.Office.Outlook.Analytic.Context;
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Office.Interop.Outlook;
using System;
using Obrabex.Sdx.Office.Outlook.Views;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using ISdxItemWrapper = Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces.ISdxItemWrapper;
// ReSharper disable InvertIf

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.EventHandlers
{
    internal class ExplorerInlineResponseEventHandler : IExplorerEventHandler<ExplorerInlineResponseEventData>
    {
        private readonly IWrapperEvents _wrapperEvents;
        private readonly IEsiSession _session;
        private readonly ILifetimeScope _iocScope;

        public ExplorerInlineResponseEventHandler(
            IWrapperEvents wrapperEvents, IEsiSession session, ILifetimeScope iocScope)
        {
            _wrapperEvents = wrapperEvents;
            _session = session;
            _iocScope = iocScope;
        }

        /// <summary>
        /// Handles an inline response opened in the explorer. The wrapper is marked as inline,
        /// whether it is newly created or reused; its email state is configured only the first time.
        /// </summary>
        public void HandleEvent(ExplorerInlineResponseEventData eventData)
        {
            if (eventData == null)
            {
                throw new ArgumentNullException("eventData cannot be null");
            }

            // Read before AddItemWrapper, which overwrites the flag of a wrapper it already holds.
            var configured = _wrapperEvents.GetWrapperForItem(eventData.Response).As<ISdxItemWrapper>()?.IsInlineRepsonse == true;
            var wrapper = _wrapperEvents.AddItemWrapper(eventData.Response, true).As<ISdxItemWrapper>();
            // Null when the factory gives no wrapper or the wrapper is not an item wrapper; then
            // nothing is recorded.
            if (wrapper != null)
            {
                // Make sure an analytics mail session exists for the response before recording it.
                if (!AnalyticsContext.ContainsMailSession(eventData.Response))
                {
                    AnalyticsContext.Create().CreateMailSession(eventData.Response, _iocScope.Resolve<IEmailJourney>());
                }
                AnalyticsContext.SessionEntry(eventData.Response).InlineResponse();

                // only configure if not already done so
                if (!configured)
                {
                    EmailUtilities.ConfigureEmailState(wrapper, eventData.PreviousEmail);
                }
                // Set after the check so the state is configured at most once per wrapper.
                wrapper.IsInlineRepsonse = true;
                
                wrapper.AttachmentsViewModel.PreloadEngine();

                // Risk-based checks are only added to messages not yet sent.
                if (!wrapper.IsSent)
                {
                    // A missing URI or an empty host leaves risk-based protection off.
                    if (!string.IsNullOrEmpty(_session.Query().RiskBasedProtectionServerUri?.IdnHost))
                    {
                        // Add Risk Based Protection for the wrapper and start watching.
                        wrapper.As<IRiskBasedProtection>()
                            .AddRiskBasedProtection()
                            .AddNotifier();

                        // The side region may be absent or show another form; the messenger is
                        // only assigned when the form is an RbpSideRegion.
                        if (Globals.SwitchAddin.RbpComposeSideRegion?.GetCurrentForm() is RbpSideRegion sideRegion)
                        {
                            sideRegion.Messenger = _iocScope.Resolve<IMessenger>();
                        }
                    }
                }
            }
        }
    }
}
