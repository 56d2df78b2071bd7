using System;
using System.Collections.Generic;
using System.Linq;
using Obrabex.Sdx.Office.Outlook.Analytic.Context;
using Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using ISdxItemWrapper = Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces.ISdxItemWrapper;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.EventHandlers
{
    internal class ExplorerInlineResponseCloseEventHandler : IExplorerEventHandler<ExplorerInlineResponseCloseEventData>
    {
        private readonly IEmailStore _emailStore;
        private readonly IWrapperEvents _wrapperEvents;

        public ExplorerInlineResponseCloseEventHandler(
            IEmailStore emailStore,
            IWrapperEvents wrapperEvents)
        {
            _emailStore = emailStore;
            _wrapperEvents = wrapperEvents;
        }

        /// <summary>
        /// Disposes every wrapper the store links to the closing inline response.
        /// </summary>
        public void HandleEvent(ExplorerInlineResponseCloseEventData eventData)
        {
            if (eventData == null)
            {
                throw new ArgumentNullException("eventData cannot be null");
            }

            var toRemove = new List<Guid>();

            foreach (ISdxItemWrapper wrapper in _emailStore.GetInlineResponsesForItem(eventData.Response).Select(x=>x.Wrapper.As<ISdxItemWrapper>()))
            {
                try
                {
                    AnalyticsContext.DisposeSession(wrapper.Item);
                }
                catch
                {
                    // A failed analytics session disposal does not stop the cleanup below.
                }
                finally
                {
                    // Runs whether or not disposal threw, so the handlers are always detached
                    // before the wrapper is disposed, and every disposed wrapper is queued for
                    // removal from the store.
                    wrapper.Opening -= _wrapperEvents.OnItemOpening;
                    wrapper.Sending -= _wrapperEvents.ItemSending;
                    wrapper.Replying -= _wrapperEvents.OnItemReplying;
                    wrapper.Forwarding -= _wrapperEvents.OnItemForwarding;
                    wrapper.Dispose();
                    toRemove.Add(wrapper.Id);
                }
            }

            // Removal waits until the loop ends, since the loop is still enumerating what the
            // store returned. An email with no wrapper yet is none of them.
            _emailStore.RemoveAll(w => w.Wrapper != null && toRemove.Contains(w.Wrapper.Id));
        }
    }
}
