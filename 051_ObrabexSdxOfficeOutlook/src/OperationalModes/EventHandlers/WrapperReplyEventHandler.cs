/*
 * Handles a reply or reply-all to a mail. It finds or creates the wrapper for the reply item,
 * bound to the Email that WrapperEvents found or created. It records the parent and the response
 * type in the item's analytics session, then runs a sensitivity check on the parent's decrypted
 * properties. A failed check cancels through the caller's CancelEventArgs, and only an allowed
 * reply is marked on the wrapper.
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
using ISdxItemWrapper = Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces.ISdxItemWrapper;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.EventHandlers
{
    internal class WrapperReplyEventHandler : IWrapperEventsHandler<WrapperReplyEventData>
    {
        private readonly IWrapperEvents _wrapperEvents;
        private readonly ITraceSource<AddinEventIds> _tracer;
        private readonly IPolicyProvider _policyProvider;

        public WrapperReplyEventHandler(IWrapperEvents wrapperEvents, ITraceSource<AddinEventIds> tracer, IPolicyProvider policyProvider)
        {
            _wrapperEvents = wrapperEvents;
            _tracer = tracer;
            _policyProvider = policyProvider;
        }

        public void HandleEvent(WrapperReplyEventData eventData)
        {
            // The trace gets "all" for reply-all and an empty string for a plain reply.
            _tracer.Trace(AddinEventIds.SdxWrapperItemReplying1, eventData.ReplyAll ? "all" : string.Empty);
            var wrapper = _wrapperEvents.AddItemWrapper(eventData.Item, false, eventData.Email).As<ISdxItemWrapper>();
            // A null wrapper, or one already marked as a reply, skips everything below, leaving
            // Cancel unchanged.
            if (wrapper != null && !wrapper.IsReply)
            {
                // ReplyAll picks the response type here and the analytics call below, so the two
                // always agree.
                AnalyticsContext.SessionEntry(wrapper.Item).SetParentEmailDetails(eventData.Parent, _policyProvider.ShouldPutSubject(),eventData.ReplyAll? ResponseType.ReplyAll : ResponseType.Reply);
              
                if (eventData.ReplyAll)
                {
                    AnalyticsContext.SessionEntry(wrapper.Item).ReplyAll();
                }
                else
                {
                    AnalyticsContext.SessionEntry(wrapper.Item).Reply();
                }
               
                // False tells the sensitivity check this is a reply, not a forward.
                eventData.CancelEventArgs.Cancel =
                    !EmailUtilities.CheckSensitivityReply((eventData.Parent).ItemProperties.GetSwitchDecrypted(),
                        false);
                if (!eventData.CancelEventArgs.Cancel)
                {
                    // SetReply runs only when not cancelled, so a rejected reply never sets
                    // IsReply.
                    wrapper.SetReply(EmailUtilities.ShouldSetEncryptionLabel(eventData.Parent));
                }

            }
        }
    }
}
