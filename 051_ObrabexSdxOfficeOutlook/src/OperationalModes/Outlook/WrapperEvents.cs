/*
 * Central point for item wrappers. It looks them up via the email store, creates them via the
 * factory, and subscribes to each new item wrapper's four events. Reply and forward events,
 * whether they come from wrappers or from explorer handlers, open an analytics mail session and
 * find or create the item's Email. They then hand off to a handler resolved from the Autofac
 * scope, which calls AddItemWrapper back. Close undoes the subscriptions and removes the entry.
 */
using System.ComponentModel;
using Autofac;
using Obrabex.Sdx.Office.Outlook.Analytic.Context;
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement;
using Obrabex.Sdx.Office.Outlook.OperationalModes.EventHandlers;
using Obrabex.Sdx.Office.Outlook.OperationalModes.Events;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Microsoft.Office.Interop.Outlook;
using ISdxItemWrapper = Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces.ISdxItemWrapper;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook
{
    internal class WrapperEvents : IWrapperEvents
    {
        private readonly ISdxItemWrapperFactory _itemWrapperFactory;
        private readonly IEmailStore _emailStore;
        private readonly ILifetimeScope _lifetimeScope;

        public WrapperEvents(ISdxItemWrapperFactory itemWrapperFactory, IEmailStore emailStore, ILifetimeScope lifetimeScope)
        {
            _itemWrapperFactory = itemWrapperFactory;
            _emailStore = emailStore;
            _lifetimeScope = lifetimeScope;
        }


        public ISdxWrapper GetWrapperForItem(object item)
        {
            return _emailStore.GetEmailForItem(item)?.Wrapper;
        }

        public ISdxWrapper AddItemWrapper(object item, bool inLineResponse, EmailManagement.Email email = null)
        {
            // An existing wrapper is returned as is with only its inline flag overwritten. For
            // example, an inline response wrapper later passed here with false ends up with
            // IsInlineRepsonse false.
            var existingWrapper = GetWrapperForItem(item).As<ISdxItemWrapper>();

            if (existingWrapper != null)
            {
                existingWrapper.IsInlineRepsonse = inLineResponse;
                return existingWrapper;
            }

            var createdWrapper = _itemWrapperFactory.GetWrapperFor(item);
            if (createdWrapper != null)
            {
                 var itemWrapper = createdWrapper.As<ISdxItemWrapper>();
                 // A wrapper that is not an item wrapper is still stored but gets no event
                 // subscriptions.
                 if (itemWrapper != null)
                 {
                     itemWrapper.Opening += OnItemOpening;
                     itemWrapper.Sending += ItemSending;
                     itemWrapper.Replying += OnItemReplying;
                     itemWrapper.Forwarding += OnItemForwarding;
                 }

                // The reply and forward paths pass the Email they already found or created, so no
                // second entry is made for the item.
                if (email != null)
                {
                    email.Wrapper = createdWrapper;
                }
                else
                {
                    _emailStore.CreateNewEmail().Wrapper = createdWrapper;
                }
                 
                 
                 return createdWrapper;
            }

           // Null when the factory makes no wrapper. An Email passed in then stays without one.
           return null;
        }

        public void OnItemOpening(ISdxItemWrapper wrapper, CancelEventArgs args)
        {
        }

        public void OnItemReplying(ISdxItemWrapper parent, object item, CancelEventArgs cancelEventArgs, bool replyAll)
        {
            // The parent's item is cast with as, so a parent that is not a MailItem passes null
            // on.
            OnItemReplying(parent.Item as MailItem, item, cancelEventArgs, replyAll);
        }

        public void OnItemReplying(MailItem parent, object item, CancelEventArgs cancelEventArgs, bool replyAll)
        {
            // The session must exist before the handler runs, because the handler calls
            // SessionEntry on this item.
            AnalyticsContext.Create().CreateMailSession(item,_lifetimeScope.Resolve<IEmailJourney>());
            // Reusing a known item's Email lets AddItemWrapper find the existing wrapper, whose
            // IsReply flag stops a second pass.
            var email = _emailStore.GetEmailForItem(item) ?? _emailStore.CreateNewEmail();
            var eventData = new WrapperReplyEventData(parent, item, cancelEventArgs, replyAll, email);

            // The handler is resolved on each call and shares these cancel args, so its decision
            // reaches the caller.
            var handler = _lifetimeScope.Resolve<IWrapperEventsHandler<WrapperReplyEventData>>();
            handler.HandleEvent(eventData);
        }

        public void OnItemForwarding(ISdxItemWrapper parent, object item, CancelEventArgs cancelEventArgs,
            bool arg4)
        {
            // The fourth argument is ignored, since forwarding has no reply-all variant.
            OnItemForwarding(parent.Item as MailItem, item, cancelEventArgs);
        }

        public void OnItemForwarding(MailItem parent, object item, CancelEventArgs cancelEventArgs)
        {
            AnalyticsContext.Create().CreateMailSession(item, _lifetimeScope.Resolve<IEmailJourney>());

            var email = _emailStore.GetEmailForItem(item) ?? _emailStore.CreateNewEmail();
            var eventData = new WrapperForwardEventData(parent, item, cancelEventArgs, email);

            var handler = _lifetimeScope.Resolve<IWrapperEventsHandler<WrapperForwardEventData>>();
            handler.HandleEvent(eventData);
        }
        
        public void ItemSending(ISdxItemWrapper wrapper, SendResult sendResult)
        {
        }

        public void Close(EmailManagement.Email email)
        {
            // Handlers are detached before removal. An email with no wrapper, or with a non-item
            // wrapper, is simply removed.
            if (email.Wrapper != null)
            {
                var wrp = email.Wrapper.As<ISdxItemWrapper>();

                if (wrp != null)
                {
                    wrp.Opening -= OnItemOpening;
                    wrp.Sending -= ItemSending;
                    wrp.Replying -= OnItemReplying;
                    wrp.Forwarding -= OnItemForwarding;
                }
            }

            _emailStore.RemoveEmail(email.Id);
        }
    }
}
