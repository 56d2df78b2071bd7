namespace Obrabex.Sdx.Office.Outlook.Wrappers
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.InteropServices;
    using CommonServiceLocator;
    using Diagnostics;
    using GalaSoft.MvvmLight.Messaging;
    using Microsoft.Office.Interop.Outlook;
    using Internal;
    using RiskBasedProtection.Contract;
    using RiskBasedProtection.Ingestion.V2;
    using RiskBasedProtection.Messages;
    using SecureMail;

    /// <summary>
    /// Wraps one calendar item and reports its recipient changes, minus the sender, to the
    /// risk-checking view model registered under the same Id.
    /// </summary>
    internal sealed class SdxAppointmentWrapper : Interfaces.ISdxWrapper, IDisposable, Interfaces.IRiskBasedProtection
    {
        private string _senderEmailAddress;
        private readonly RecipientExpander _expander;
        private readonly IMessenger _messenger;
        private ItemRecipientsChangeNotifier _notifier;
        private AppointmentItem _item;
        private IRiskBasedProtectionViewModel _riskBasedProtectionViewModel;

        /// <summary>
        /// Gets the id of the wrapped object
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets the wrapped outlook item
        /// </summary>
        /// <remarks>
        /// Typecast to <see cref="AppointmentItem" /></remarks>
        public Object Item => _item;

        public Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders.IMailProperties MailProperties =>
            ServiceLocator.GetInstance<Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders.IMailProperties>();

        /// <summary>Appointments run no send or attachment pipeline, so the context is not kept.</summary>
        public Interfaces.ISdxWrapper WithLifetimeContext(Obrabex.Libraries.SwitchPackager.Pipelines.Context.IMailComposeContext mailComposeContext) => this;

        /// <summary>
        /// Gets the viewmodel used for risk based protecting this wrapped object
        /// </summary>
        public IRiskBasedProtectionViewModel RiskBasedProtectionViewModel => _riskBasedProtectionViewModel;

        public static IServiceLocator ServiceLocator { get; set; }

        public SdxAppointmentWrapper()
        {
            _expander = new RecipientExpander();
            // ServiceLocator is static and must be assigned before any instance is constructed, or
            // this line throws.
            _messenger = ServiceLocator.GetInstance<IMessenger>();
        }

        public SdxAppointmentWrapper WithItem(object item)
        {
            try
            {
                // A non-appointment item makes _item null, so the next line throws; the exception
                // is traced and rethrown.
                _item = item as AppointmentItem;
                // The id is stored on the item, so wrapping the same item again gives the same Id
                // and the same messenger token.
                Id = SwitchItemProperties.GetMessageIdentification(_item.ItemProperties) ?? Guid.NewGuid();

                if (SwitchItemProperties.GetMessageIdentification(_item.ItemProperties) == null)
                {
                    SwitchItemProperties.SetMessageIdentification(_item.ItemProperties, Id);
                }

                Globals.SwitchAddin.Trace(AddinEventIds.SdxAppointmentWrapperItemCreated, GetHashCode());
            }
            catch (Exception e)
            {
                //the trace source may not yet be initialised when this is run, so I'm using the .net trace
                Trace.WriteLine(e.ToString());
                throw;
            }

            return this;
        }

        /// <summary>
        /// Regiters an event on the wrapped item to indicate when recepients have been added / removed / changed.
        /// </summary>
        public Interfaces.IRiskBasedProtection AddNotifier()
        {
            // The notifier is created once; later calls only raise a change now so listeners get
            // the current recipients.
            if (_notifier == null)
            {
                _notifier = new ItemRecipientsChangeNotifier(this, TimeSpan.FromSeconds(.5));
                _notifier.RecipientsChanged += OnRecipientsChanged;
                _notifier.Start();
            }
            else
            {
                // Manually raise the event if the notifier is already initialised.
                OnRecipientsChanged(this, EventArgs.Empty);
            }

            return this;
        }

        /// <summary>
        /// Creates the viewmodel used for risk based protection and ties it to the id of this item. 
        /// </summary>
        public Interfaces.IRiskBasedProtection AddRiskBasedProtection()
        {
            // log any exception getting the address and use the session user if failed.

            try
            {
                // When the account is missing or has no SMTP address, the session user's address
                // is used. If this throws, the sender stays unset and no recipient is removed
                // later.
                _senderEmailAddress = (_item.SendUsingAccount as Account)?.SmtpAddress ?? AddressBook.GetSessionUserAddress();
            }
            catch (Exception)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, "Failed to Obtain Sender Address");
            }

            _riskBasedProtectionViewModel = ServiceLocator.GetInstance<IRiskBasedProtectionViewModel>();
            // This Id is the messenger token used in OnRecipientsChanged, so only listeners
            // registered with it get the messages.
            _riskBasedProtectionViewModel.Id = Id;
            return this;
        }

        public Interfaces.IRiskBasedProtection UpdateRiskBasedProtection()
        {
            // trigger an update to the rbp
            OnRecipientsChanged(this, EventArgs.Empty);

            return this;
        }

        public bool ShouldEnable()
        {
            return true;
        }

        public bool SidePanelVisible { get; set; }

        /// <summary>
        /// Raises a message for a recepient change for errors to occur in the system.
        /// </summary>
        /// <remarks>
        /// When a recepeint list changes then a <see cref="ComposeChangeMessage" /> message is passed on the <see cref="Messenger" /> containing all the relevant recepients.  
        /// </remarks>
        private void OnRecipientsChanged(object sender, EventArgs args)
        {
            _messenger.Send(GetComposeChangeMessage(true), Id);
        }

        public ComposeChangeMessage GetComposeChangeMessage(bool expandList)
        {
            // Recipients can be null, and the event then carries a null array rather than an empty
            // one.
            var recipients = _expander.Expand(this, SdxUserSettings.GetExpansionTimeout(), expandList).Recipients?.ToList();

            // Remove the sender address from the list of recipients
            recipients?.RemoveAll(x => x.Smtp?.Equals(_senderEmailAddress,
                                          StringComparison.OrdinalIgnoreCase) ??
                                      false);

            var args = new MailItemChangeEvent
            {
                ConversationIndex = _item.ConversationIndex,
                InReplyTo = _item.PropertyAccessor.GetInReplyTo(),
                EmailIdentifier = Id.ToString("N"),
                Recipients = recipients?.ToArray(),
                SendingFromAddress = _senderEmailAddress,
                PropertyAccessor = _item.PropertyAccessor,
                Wrapper = this
            };

            return new ComposeChangeMessage(args);
        }

        /// <summary>
        /// Dispose all resources
        /// </summary>
        /// <param name="disposing">
        /// Whether to dispose all managed or just the unmanaged
        /// </param>
        private void Dispose(bool disposing)
        {
            // unregister notifiers etc
            if (disposing && _item != null && _notifier != null)
            {
                // Only on explicit Dispose; the finalizer path skips the notifier and only
                // releases the COM item.
                _notifier.RecipientsChanged -= OnRecipientsChanged;
                _notifier?.Dispose();
                _notifier = null;
            }

            if (_item != null)
            {
                // ReleaseComObject returns the remaining reference count, which is traced.
                var releaseCount = Marshal.ReleaseComObject(_item);
                Globals.SwitchAddin.Trace(AddinEventIds.ComItemReleasing2, "SdxAppointmentItem", releaseCount);
                _item = null;
            }
        }

        /// <summary>
        /// Dispose all resources 
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already cleared _item, so the finalizer has nothing left to
            // release.
            GC.SuppressFinalize(this);
        }

        //Finalizer; here for safety purposes if the dev does not call Dispose.
        ~SdxAppointmentWrapper()
        {
            Dispose(false);
        }
    }
}
