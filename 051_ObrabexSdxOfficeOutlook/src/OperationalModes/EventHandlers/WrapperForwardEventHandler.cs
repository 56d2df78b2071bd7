/*
 * Handles a forward of a mail. It finds or creates the wrapper for the new item, bound to the
 * Email that WrapperEvents found or created. It records the forward and its parent in the item's
 * analytics session, which WrapperEvents created just before. A sensitivity check on the parent's
 * decrypted properties then decides whether to cancel, and only an allowed forward marks the
 * wrapper as a forward.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Analytic.Context;
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook;
using Obrabex.Sdx.Office.Outlook.SecureMail;

using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces; 
using System.Windows.Forms;
using ISdxItemWrapper = Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces.ISdxItemWrapper;


namespace Obrabex.Sdx.Office.Outlook.OperationalModes.EventHandlers
{
    internal class WrapperForwardEventHandler : IWrapperEventsHandler<WrapperForwardEventData>
    {
        private readonly IWrapperEvents _wrapperEvents;
        private readonly ITraceSource<AddinEventIds> _tracer;
        private readonly IPolicyProvider _policyProvider;


        public WrapperForwardEventHandler(
            IWrapperEvents wrapperEvents,
            ITraceSource<AddinEventIds> tracer,
            IPolicyProvider policyProvider)
        {
            _wrapperEvents = wrapperEvents;
            _tracer = tracer;
            _policyProvider = policyProvider;
        }

        public void HandleEvent(WrapperForwardEventData eventData)
        {
            _tracer.Trace(AddinEventIds.SdxWrapperItemForwarding);
            var wrapper = _wrapperEvents.AddItemWrapper(eventData.Item, false, eventData.Email).As<ISdxItemWrapper>();
            // A null wrapper, or one already marked as a forward, skips analytics and the check,
            // leaving Cancel as the caller set it.
            if (wrapper != null && !wrapper.IsForward)
            {
                AnalyticsContext.SessionEntry(wrapper.Item).SetParentEmailDetails(eventData.Parent, _policyProvider.ShouldPutSubject(),ResponseType.Forward);
                AnalyticsContext.SessionEntry(wrapper.Item).Forward();

                // True tells the sensitivity check this is a forward. A false result cancels
                // through the caller's shared CancelEventArgs.
                eventData.CancelEventArgs.Cancel =
                    !EmailUtilities.CheckSensitivityReply((eventData.Parent).ItemProperties.GetSwitchDecrypted(),
                        true);
                if (!eventData.CancelEventArgs.Cancel)
                {
                    // The wrapper is flagged only after the check passes, so a cancelled forward
                    // never sets IsForward.
                    wrapper.SetForward(EmailUtilities.ShouldSetEncryptionLabel(eventData.Parent));
                }

            }
        }
    }
}
