/*
 * Wraps one Outlook MailItem for the add-in and exposes its fields, the add-in's stored records
 * and its attachments through the add-in's interfaces. It keeps the chosen classification label
 * and the NotBefore/NotAfter window in a draft record stored on the item. It tracks attachments in
 * an attachments view model and a compose context, and reports progress to an analytics email
 * journey. When recipients change, it publishes compose-change messages keyed by Id. When Outlook
 * raises send, it validates and runs the send pipeline, and the pipeline's outcome decides whether
 * Outlook's own send is cancelled. The static ServiceLocator must be assigned before construction,
 * and WithLifetimeContext must set MailContext before attachment handling or sending.
 */
using Obrabex.Sdx.Office.Outlook.SecureMail.Headers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Messaging;
using MediatR;
using Microsoft.Office.Interop.Outlook;
using Optional;
using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Obrabex.libraries.OutlookDeveloperFramework.OutlookExtenders;
using Obrabex.libraries.OutlookDeveloperFramework.Wrappers;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Analytic.Context;
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Extensions.Outlook;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.Mapi;
using Obrabex.Sdx.Office.Outlook.OperationalModes;
using Obrabex.Sdx.Office.Outlook.Pipeline.Mediator.Messages;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
using Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SwitchPackager.Abstractions;
using Obrabex.Libraries.SwitchPackager.Completors;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Exception = System.Exception;
using Attachment = Microsoft.Office.Interop.Outlook.Attachment;

namespace Obrabex.Sdx.Office.Outlook.Wrappers
{
    internal sealed partial class SdxMailItemWrapper : ISdxItemWrapper, INotifyPropertyChanged, IMapiFieldUpdater, IRiskBasedProtection, IPreview
    {
        #region Events

        /// <summary>
        /// Raised from OnItemOpen; a handler may set Cancel, and that value is copied back into
        /// Outlook's cancel flag.
        /// </summary>
        public event Action<ISdxItemWrapper, CancelEventArgs> Opening;
        /// <summary>
        /// Raised from OnItemForward with the reply-all flag always false; a handler's Cancel is
        /// copied back to Outlook.
        /// </summary>
        public event Action<ISdxItemWrapper, object, CancelEventArgs, bool> Forwarding;
        /// <summary>
        /// Raised from OnItemReply with false and from OnItemReplyAll with true as the last
        /// argument.
        /// </summary>
        public event Action<ISdxItemWrapper, object, CancelEventArgs, bool> Replying;
        /// <summary>
        /// The code here never invokes this event; it only tests it for subscribers. With no
        /// subscriber, OnItemSend skips validation and the send pipeline.
        /// </summary>
        public event Action<ISdxItemWrapper, SendResult> Sending;
        #endregion

        #region Fields
        private static object _lock = new object();
        private MailItem _item;
        /// <summary>
        /// OR-ed with MAPI_BEST_ACCESS for the second Redemption lookup in GetInternetMessageId,
        /// which runs only after a plain lookup returned no message id.
        /// </summary>
        private const int MAPI_NO_CACHE = 0x200;
        private const int MAPI_BEST_ACCESS = 0x10;
        private readonly RecipientExpander _expander;
        /// <summary>
        /// Created on the first AddNotifier call and reused after that, so the RecipientsChanged
        /// handler is attached only once.
        /// </summary>
        private ItemRecipientsChangeNotifier _notifier;
        /// <summary>
        /// SetForward sets _isForward before it calls SetReply and clears _isReply afterwards, so a
        /// forwarded item ends with only _isForward true.
        /// </summary>
        private bool _isReply;
        private bool _isForward;
        private bool _switchDisabled;
        private bool _inlineResponse;
        /// <summary>
        /// Some paths write this field directly, which skips saving the draft record and updating
        /// the journey; the ClassificationId setter does both.
        /// </summary>
        private string _classificationId;
        /// <summary>
        /// Restored from the draft record in RefreshDefaultSecurityClassificationId; the
        /// NotBeforeUtc setter persists changes.
        /// </summary>
        private DateTime? _notBeforeUtc;
        /// <summary>
        /// Cached value; while it is null, the getter reads the copy stored in the item properties
        /// instead.
        /// </summary>
        private DecryptedSwitchMessage _decryptedSwitchMessage;
        private AttachmentsViewModel _attachmentsViewModel;
        private SdxPreviewViewModel _previewViewModel;
        private IEmailJourney _emailJourney;
        private IRiskBasedProtectionViewModel _riskBasedProtectionViewModel;
        private IDemEngineLoader _demEngineLoader;
        private DateTime? _notAfterUtc;
        private readonly IMessenger _messenger;
        private readonly IMediaInfoProvider _mediaInfoProvider;
        private readonly IEsiSession _session;
        private readonly IDialogMessageCoordinator _dialogMessageCoordinator;
        private readonly IPolicyProvider _policyProvider;
        private readonly IExpansionSettings _expansionSettings;
        private readonly IMediator _mediator;
        /// <summary>
        /// Rebuilt from the item on every AddNotifier call.
        /// </summary>
        private RecipientHistory _recipientHistory;
        private readonly IObrabexFileReader _obrabexFileReader;
        #endregion

        #region Properties
        public object Item => _item;

        public IMailProperties MailProperties { get; }

        /// <summary>
        /// Compares the trimmed sender address with the signed-in user's principal name, ignoring
        /// case. SenderEmailAddress returns an empty string rather than null on failure, so an
        /// unresolved sender yields false through the comparison.
        /// </summary>
        public bool SwitchIdMatches => SenderEmailAddress() != null && SenderEmailAddress().Trim().Equals(_session.Policies().UserAccountInfo.UserPrincipalName.Trim(), StringComparison.InvariantCultureIgnoreCase);

        public IMailComposeContext MailContext { get; set; }

        public ICategoriesAbstraction OutlookCategories { get; private set; }

        /// <summary>
        /// The constructor resolves seven services from this locator, and AddRiskBasedProtection
        /// resolves one more, so it must be set before the first wrapper is built.
        /// </summary>
        public static IServiceLocator ServiceLocator { get; set; }

        public bool IsReply
        {
            get
            {
                return _isReply;
            }
        }

        public bool IsForward
        {
            get
            {
                return _isForward;
            }
        }

        /// <summary>
        /// The setter also pushes the flag into the attachments view model, so that view model must
        /// exist first. The flag decides whether OnItemSend re-wraps attachments and which window
        /// SendWithPipeline uses as the dialog parent.
        /// </summary>
        public bool IsInlineRepsonse
        {
            get => _inlineResponse;
            set => _inlineResponse = _attachmentsViewModel.IsInlineRepsonse = value;
        }

        public bool IsInUse { get; set; }

        public bool SwitchDisabledForItem
        {
            get => _switchDisabled;
            set
            {
                // CallerMemberName makes the notification carry "SwitchDisabledForItem".
                _switchDisabled = value; OnPropertyChanged();
            }
        }

        public DecryptedSwitchMessage DecryptedSwitchMessage
        {
            // Prefers the cached value over the stored property.
            get => _decryptedSwitchMessage ?? SwitchItemProperties.GetSwitchDecrypted(_item.ItemProperties);
            set
            {
                _decryptedSwitchMessage = value;
                // Writes both the cache and the item property, so the getter stays consistent
                // either way.
                SwitchItemProperties.SetSwitchDecrypted(_item.ItemProperties, value);
            }
        }

        public EncryptedSwitchMessage EncryptedSwitchMessage
        {
            // Returns null for a forward whatever is stored; SetForward also clears the stored
            // value.
            get => _isForward ? null : SwitchItemProperties.GetSwitchEncrypted(_item.ItemProperties);
            set => SwitchItemProperties.SetSwitchEncrypted(_item.ItemProperties, value);
        }

        public DraftSwitchMessge DraftSwitchMessge
        {
            get => SwitchItemProperties.GetSwitchDraft(_item.ItemProperties);
            set => SwitchItemProperties.SetSwitchDraft(_item.ItemProperties, value);
        }

        public bool HasSwitchAttachment
        {
            get
            {
                // True when any non-OLE attachment's file name ends with ".switch"; the match is
                // case-sensitive.
                return _item.Attachments.ComLinq<Attachment>()
                    .Any(x => x.Type != OlAttachmentType.olOLE && x.FileName.EndsWith(".switch"));
            }
        }
        #endregion

        /// <summary>
        /// Picks the label in this order: a stored draft label that still exists in the policy,
        /// then the default reply label for items flagged as replies, then the policy's default
        /// email label, then the first label shown in the email client. If none applies, the
        /// current label is kept. It does nothing for sent items or when no user is signed in.
        /// </summary>
        public void RefreshDefaultSecurityClassificationId()
        {
            if (IsSent || !_session.SessionStatus().IsSignedIn) { return; }

            var policy = _session.Policies().GetClassificationPolicy();
            // The using block releases the ItemProperties COM object when the block ends.
            using (var itemProperties = _item.ItemProperties.WithComCleanup())
            {
                var draftLabel = SwitchItemProperties.GetSwitchDraft(itemProperties.Resource);
                if (draftLabel != null)
                {
                    // The draft's validity window is restored even when its label is later
                    // replaced.
                    _notBeforeUtc = draftLabel.NotBefore;
                    _notAfterUtc = draftLabel.NotAfter;
                    if (policy.Labels.Any(l => l.Id == draftLabel.LabelId))
                    {
                        _classificationId = draftLabel.LabelId;
                        // This early return skips the journey update at the end of the method.
                        return;
                    }
                    // The flag must be a boxed bool set to true; a missing or non-bool value falls
                    // through to the email defaults.
                    if(SwitchItemProperties.Get(itemProperties.Resource, "switch.messagereply") is bool reply && reply && !policy.DefaultReplyLabelId.IsNullOrEmpty())
                    {
                        // Assigned through the property so the draft record is saved and the
                        // journey updated; the return skips the final journey call.
                        ClassificationId = policy.DefaultReplyLabelId;
                        return;
                    }
                }

                // Reached when there is no draft, or when the draft's label is no longer in the
                // policy and the reply branch did not apply.
                if (policy.DefaultEmailLabelId.IsNullOrEmpty())
                {
                    var defaultLabel = policy.Labels.FirstOrDefault(l => l.ShowInEmailClient);
                    if (defaultLabel != null) { _classificationId = defaultLabel.Id; }
                }
                else
                {
                    _classificationId = policy.DefaultEmailLabelId;
                }
            }
            RetrieveEmailJourney().SetClassification(ClassificationId);
        }

        /// <summary>
        /// Only services are resolved here. _item is not assigned, so members that touch the item
        /// fail until WithItem attaches one, as SendCopy does.
        /// </summary>
        public SdxMailItemWrapper(IMediaInfoProvider mediaInfoProvider, IEsiSession session, IPolicyProvider policyProvider)
        {
            _messenger = ServiceLocator.GetInstance<IMessenger>();
            _dialogMessageCoordinator = ServiceLocator.GetInstance<IDialogMessageCoordinator>();
            _demEngineLoader = ServiceLocator.GetInstance<IDemEngineLoader>();
            _expansionSettings = ServiceLocator.GetInstance<IExpansionSettings>();
            _obrabexFileReader = ServiceLocator.GetInstance<IObrabexFileReader>();
            MailProperties = ServiceLocator.GetInstance<IMailProperties>();
            _mediator = ServiceLocator.GetInstance<IMediator>();

            _policyProvider = policyProvider;
            _mediaInfoProvider = mediaInfoProvider;
            _session = session;
            _expander = new RecipientExpander();
        }

        /// <summary>
        /// A known attachment removed while not sending is dropped from both the compose context
        /// and the view model. During send, or for an unknown attachment, only the view model is
        /// told, so the compose context is left to GetFinalAttachments.
        /// </summary>
        private void AttachmentRemove(Attachment attachment)
        {
            var attWrapper = _attachmentsViewModel.GetWrapperForAttachment(attachment);

            if (attWrapper != null && !IsSendPressed)
            {
                var wrapperAbstraction = SdxAttachmentWrapperAbstraction.CreateForWrapper(attWrapper);
                MailContext.RemoveAttachment(wrapperAbstraction);
                _attachmentsViewModel.Remove(attachment);
            }
            else
            {
                _attachmentsViewModel.OnAttachmentRemove(attachment);
            }
        }

        /// <summary>
        /// Attachments whose Type is 0 are ignored. Others are registered in the view model, but
        /// only regular, non-inline, non-.switch attachments added outside send also reach the
        /// compose context and journey. The method returns true only in that case.
        /// </summary>
        private bool AttachmentAdd(Attachment attachment)
        {
            if (attachment.Type != 0)
            {
                var attWrapper = _attachmentsViewModel.OnAttachmentAdd(attachment);

                if (attWrapper != null && !IsSendPressed && !attWrapper.IsInlineAttachment() && !attWrapper.IsSwitchAttachment())
                {
                    MailContext.AddAttachment(SdxAttachmentWrapperAbstraction.CreateForWrapper(attWrapper));

                    RetrieveEmailJourney().AddAttachmentContext(AttachmentAnalytics.FromWrapper(attWrapper));
                    return true;
                }
            }

            return false;
        }

        private void AttachmentAddWithEvent(Attachment attachment)
        {
            if (AttachmentAdd(attachment))
            {
                // Fetches the wrapper again to decide whether to log the addition; backing files
                // are not recorded in the journey.
                var attWrapper = _attachmentsViewModel.OnAttachmentAdd(attachment);
                if (!attWrapper.IsBackingFile())
                {
                    RetrieveEmailJourney().AddAttachment(attWrapper.Id);
                }
            }
        }

        private void OnAfterWrite()
        {
            // Draft saves are not logged once send is pressed or while events are suppressed.
            if (IsSendPressed || ShouldSuppressEvents) { return; }

            RetrieveEmailJourney().SaveToDraft();
        }

        /// <summary>
        /// The first call starts a notifier with a half-second interval that raises
        /// OnRecipientsChanged. Later calls publish a compose-change message straight away instead.
        /// It returns this so calls can be chained.
        /// </summary>
        public IRiskBasedProtection AddNotifier()
        {
            _recipientHistory = new RecipientHistory(_item);
            if (_notifier == null)
            {
                _notifier = new ItemRecipientsChangeNotifier(this, TimeSpan.FromSeconds(.5), _recipientHistory);
                _notifier.RecipientsChanged += OnRecipientsChanged;
                _notifier.Start();
            }
            else
            {
                OnRecipientsChanged(this, EventArgs.Empty);
            }

            return this;
        }

        public string SenderEmailAddress()
        {
            // Falls back in order: the send-using account's SMTP address, the address-book
            // resolution of the item's sender address, the session user's address, then an empty
            // string. Any exception is traced and also yields an empty string.
            try
            {
                //Tries to find the "Send from" account
                return SendUsingAccount.GetSmtpAddress()
                    .Coalesce(() =>
                    {
                        var address = AddressBook.GetSmtpAddress(_item.SenderEmailAddress);
                        if (!string.IsNullOrEmpty(address))
                        {
                            return address;
                        }

                        // None hands over to the next source in the chain.
                        return Maybe<string>.None();
                    })
                    .Coalesce(AddressBook.GetSessionUserAddress)
                    .ValueOrDefault(() => string.Empty);
            }
            catch (Exception)
            {
                Globals.SwitchAddin.Trace(AddinEventIds.GenericVerbose1, "Failed to Obtain Sender Address");
            }

            return string.Empty;
        }

        public IRiskBasedProtection AddRiskBasedProtection()
        {
            // Every call takes a new view model from the locator and tags it with the current Id,
            // so Id should already be final.
            _riskBasedProtectionViewModel = ServiceLocator.GetInstance<IRiskBasedProtectionViewModel>();
            _riskBasedProtectionViewModel.Id = Id;
            return this;
        }

        public IRiskBasedProtection UpdateRiskBasedProtection()
        {
            // Re-publishes the current recipient state on demand, using the same path as a
            // notifier tick.
            OnRecipientsChanged(this, EventArgs.Empty);
            return this;
        }

        public bool ShouldEnable()
        {
            // The wrapper's UI is disabled once the item has been sent.
            return !IsSent;
        }

        public bool ShouldSuppressEvents { get; set; }
        public bool SidePanelVisible { get; set; }

        public bool ShouldShowButton()
        {
            return true;
        }

        /// <summary>
        /// Assigned a new Guid by the first SetForward call. It is the messenger token in
        /// OnRecipientsChanged, and in GetComposeChangeMessage it is formatted with "N" as 32 hex
        /// digits without hyphens.
        /// </summary>
        public Guid Id { get; private set; }

        #region Readonly


        public string EntryId => _item.EntryID;

        /// <summary>
        /// Returns the live COM collection and not a copy.
        /// </summary>
        public Recipients Recipients => _item.Recipients;

        public string ToRecipients
        {
            get => _item.To;
            set => _item.To = value;
        }

        public string CcRecipients
        {
            get => _item.CC;
            set => _item.CC = value;
        }

        public string BccRecipients
        {
            get => _item.BCC;
            set => _item.BCC = value;
        }

        public string Subject
        {
            get => _item.Subject;
            set => _item.Subject = value;
        }

        public string HtmlBody
        {
            get => _item.HTMLBody;
            set => _item.HTMLBody = value;
        }

        public string Body
        {
            get => _item.Body;
            set => _item.Body = value;
        }

        public long Size => _item.Size;

        public string Categories
        {
            get => _item.Categories;
            set => _item.Categories = value;
        }

        public OlBodyFormat BodyFormat
        {
            get => _item.BodyFormat;
            set => _item.BodyFormat = value;
        }

        public Account SendUsingAccount
        {
            // Tolerates a missing item by returning null, unlike the other accessors here.
            get => _item?.SendUsingAccount;
            set => _item.SendUsingAccount = value;
        }

        public AddressEntry Sender
        {
            get => _item.Sender;
            set => _item.Sender = value;
        }

        /// <summary>
        /// Returns -1 when the parent is not a folder or the property read throws. If the property
        /// is read but its text does not parse, TryParse writes 0, so the result is 0 and not -1.
        /// </summary>
        public long GetMaxSubmitMessageSize()
        {
            const string MaxSubmitMessageSizePropertyKey = "http://schemas.microsoft.com/mapi/proptag/0x666D0003";
            var maxSubmitMessageSize = -1L;

            try
            {
                if (_item.Parent is MAPIFolder folder)
                {
                    Store store = null;
                    PropertyAccessor propertyAccessor = null;
                    try
                    {
                        // Store and accessor are released in the finally block, accessor first;
                        // the folder is released after this try.
                        store = folder.Store;
                        propertyAccessor = store.PropertyAccessor;

                        long.TryParse(propertyAccessor.GetProperty(MaxSubmitMessageSizePropertyKey).ToString(),
                            out maxSubmitMessageSize);
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        if (propertyAccessor != null)
                        {
                            Marshal.ReleaseComObject(propertyAccessor);
                        }

                        if (store != null)
                        {
                            Marshal.ReleaseComObject(store);
                        }
                    }

                    Marshal.ReleaseComObject(folder);
                }
            }
            catch (Exception ex)
            {
                // Failures are traced only, and the method returns whatever value was set before
                // the failure.
                Globals.SwitchAddin.Trace(AddinEventIds.FailedToGetMaxSubmitMessageSize, ex);
            }

            return maxSubmitMessageSize;
        }

        public object MapiInterface => _item.MAPIOBJECT;
        #endregion

        public IRiskBasedProtectionViewModel RiskBasedProtectionViewModel => _riskBasedProtectionViewModel;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When the property is "ConversationTopic" and the policy allows subjects, the journey
        /// receives the subject before listeners are notified.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (!string.IsNullOrEmpty(propertyName) && propertyName == "ConversationTopic" && _policyProvider.ShouldPutSubject())
            {
                RetrieveEmailJourney().Subject(Subject);
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Binds the compose context to an abstraction of this wrapper. For unsent items it then
        /// registers the attachments already on the item. It must run before attachment events or
        /// send, because both use MailContext.
        /// </summary>
        public ISdxWrapper WithLifetimeContext(IMailComposeContext mailComposeContext)
        {
            MailContext = mailComposeContext.WithMailItem(SdxItemWrapperAbstraction.CreateForWrapper(this));

            if (!IsSent)
            {
                AddPreAttachedFiles();
            }

            return this;
        }

        /// <summary>
        /// Each existing attachment goes through the same filter as a newly added one, without the
        /// journey's add event.
        /// </summary>
        private void AddPreAttachedFiles()
        {
            if (_item.Attachments.Count > 0)
            {
                foreach (Attachment attachment in _item.Attachments)
                {
                    AttachmentAdd(attachment);
                }
            }
        }

        /// <summary>
        /// The setter acts only on a change under ordinal string comparison. It saves the whole
        /// draft record, including both dates, before telling the journey.
        /// </summary>
        public string ClassificationId
        {
            get => _classificationId;
            set
            {
                if (_classificationId != value)
                {
                    _classificationId = value;
                    SaveSwitchDraft();
                    RetrieveEmailJourney().SetClassification(value);
                }
            }
        }

        public object Parent => _item.Parent;

        /// <summary>
        /// A change rewrites the draft record but, unlike ClassificationId, does not touch the
        /// journey.
        /// </summary>
        public DateTime? NotBeforeUtc
        {
            get => _notBeforeUtc;
            set
            {
                if (_notBeforeUtc != value)
                {
                    _notBeforeUtc = value;
                    SaveSwitchDraft();
                }
            }
        }

        public DateTime? NotAfterUtc
        {
            get => _notAfterUtc;
            set
            {
                if (_notAfterUtc != value)
                {
                    _notAfterUtc = value;
                    SaveSwitchDraft();
                }
            }
        }

        public bool IsSent => _item.Sent;

        /// <summary>
        /// Set by OnItemSend before validation and reset only by HandleFailedSend. While true,
        /// attachment changes bypass the compose context and after-write draft logging is skipped.
        /// </summary>
        public bool IsSendPressed { get; private set; }

        public bool ReadReceiptRequested
        {
            get => _item.ReadReceiptRequested;
            set => _item.ReadReceiptRequested = value;
        }

        public OlImportance Importance
        {
            get => _item.Importance;
            set => _item.Importance = value;
        }

        /// <summary>
        /// Marks the item as a reply. When a user is signed in, it records the reply-pressed state
        /// unless the item is a forward, then fills the label. The reply default wins for a
        /// switched parent; an empty label then takes the email default, and an empty result takes
        /// the first client-visible label.
        /// </summary>
        public void SetReply(bool parentMessageSwitched)
        {
            _isReply = true;

            if (_session.SessionStatus().IsSignedIn)
            {
                if (!_isForward)
                {
                    _item.PropertyAccessor.StoreEmailState(EmailState.IsReplyPressed);
                }

                var policy = _session.Policies().GetClassificationPolicy();

                if (parentMessageSwitched &&
                    !policy.DefaultReplyLabelId.IsNullOrEmpty())
                {
                    ClassificationId = policy.DefaultReplyLabelId;
                }

                // Example: the parent is not switched, the label is null and DefaultEmailLabelId
                // is empty, so the label becomes "" and a draft is saved; the next check then
                // falls through.
                if (ClassificationId.IsNullOrEmpty())
                {
                    ClassificationId = policy.DefaultEmailLabelId;
                }

                if (!ClassificationId.IsNullOrEmpty())
                {
                    return;
                }

                var defaultLabel = policy.Labels.FirstOrDefault(l => l.ShowInEmailClient);
                // Written to the field directly, so this fallback saves no draft and does not
                // notify the journey.
                if (defaultLabel != null) { _classificationId = defaultLabel.Id; }
            }
        }

        /// <summary>
        /// Only the first call creates the new Id and stores it as the opinion context id.
        /// _isForward is set before SetReply so the reply-pressed state is not stored. The forward
        /// state is then stored, the encrypted message cleared and _isReply reset.
        /// </summary>
        public void SetForward(bool parentMessageSwitched)
        {
            if (!_isForward)
            {
                Id = Guid.NewGuid();
                _item.PropertyAccessor.SetOpinionContextId(Id);
            }

            _isForward = true;
            SetReply(parentMessageSwitched);

            _item.PropertyAccessor.StoreEmailState(EmailState.IsForwardPressed);
            _item.ItemProperties.SetSwitchEncrypted(null);

            _isReply = false;
        }

        private void OnRecipientsChanged(object sender, EventArgs args)
        {
            // For a reply, the first call stores the original recipients and reuses that same
            // expansion. Once originals exist, StoreOriginalRecipients returns None and the
            // recipients are expanded again.
            var composeChangeMessage = _isReply
                ? GetComposeChangeMessage(expandList: true, StoreOriginalRecipients(expandList: true))
                : GetComposeChangeMessage(expandList: true);

            // Sent with Id as the token, so only receivers registered for this item's Id get it.
            _messenger.Send(composeChangeMessage, Id);
        }

        /// <summary>
        /// Runs the expansion only when the stored MAPI JSON has no original recipients yet; it
        /// returns the result so the caller can avoid a second expansion.
        /// </summary>
        private Maybe<RecipientResult> StoreOriginalRecipients(bool expandList)
        {
            var mapiJson = _item.PropertyAccessor.RetrieveMapiJson();

            if (mapiJson.OriginalRecipients == null)
            {
                var result = _expander.Expand(this, _expansionSettings.ExpansionTimeout(), expandList);

                var originalRecipients = RecipientBuilder.CreateFrom(result.Recipients.Flatten().ToArray()).Build();

                _item.PropertyAccessor.StoreOriginalRecipients(originalRecipients);

                return result;
            }

            return Maybe<RecipientResult>.None();
        }

        /// <summary>
        /// Get the Change Message that represents where we are at Email Compose Time
        /// </summary>
        /// <param name="expandList">do we want to expand the distribution lists or not</param>
        /// <returns>ComposeChangeMessage</returns>
        public ComposeChangeMessage GetComposeChangeMessage(bool expandList)
        {
            return GetComposeChangeMessage(expandList, Maybe<RecipientResult>.None());
        }

        /// <summary>
        /// Uses the supplied expansion if there is one and otherwise expands now, tracing the
        /// elapsed time. The label lookup ignores case. A null or unknown ClassificationId gives
        /// sensitivity 0.
        /// </summary>
        private ComposeChangeMessage GetComposeChangeMessage(bool expandList, Maybe<RecipientResult> maybeRecipientResult)
        {
            
            var stopWatch = Stopwatch.StartNew();

            var recipientResult = maybeRecipientResult.ValueOrDefault(() =>
            {
                return _expander.Expand(this, _expansionSettings.ExpansionTimeout(), expandList);
            });

            // The trace counts the flattened recipients, while the event carries the unflattened
            // list.
            var recipients = recipientResult.Recipients.Flatten().ToArray();

            Globals.SwitchAddin.Trace(AddinEventIds.ExpandingRecipients4, expandList, stopWatch.Elapsed, recipientResult.State, recipients.Length);

            var policy = _session.Policies().GetClassificationPolicy();
            var securityLabel = policy.Labels.FirstOrDefault(x => x.Id.Equals(ClassificationId, StringComparison.OrdinalIgnoreCase));
            var changeMessage = new MailItemChangeEvent
            {
                ClassificationId = ClassificationId,
                DefaultClassificationId = IsReply ? policy.DefaultReplyLabelId : policy.DefaultEmailLabelId,
                ClassificationSensitivity = securityLabel?.Sensitivity ?? 0,
                ConversationIndex = _item.ConversationIndex,
                InReplyTo = _item.PropertyAccessor.GetInReplyTo(),
                EmailIdentifier = Id.ToString("N"),
                Recipients = recipientResult.Recipients?.ToArray(),
                SendingFromAddress = GetAdd(),
                SendingSenderAddress = RetrieveSenderAddress(),
                Subject = _policyProvider.ShouldPutSubject() ? Subject : string.Empty,
                Body = GetBody(),
                PropertyAccessor = _item.PropertyAccessor,
                Wrapper = this,
                ExpansionState = recipientResult.State,
                MessageClass = _item.MessageClass
            };

            return new ComposeChangeMessage(changeMessage);
        }

        private string GetBody()
        {
            // No configured length means no body is sent. Otherwise it is cut to that length: with
            // a limit of 100, a 250-character body gives its first 100 characters and a
            // 40-character body is returned whole.
            var opinionBodyLength = _policyProvider.GetOpinionBodyLength();
            if (opinionBodyLength == null) { return null; }
            var body = _item.Body;
            return opinionBodyLength <= body.Length ? body.Substring(0, opinionBodyLength.Value) : body;
        }

        private string GetAdd()
        {
            // Falls back to the raw sender address, then the account's SMTP address; the result
            // can be null.
            var address = RetrieveFromAddress();
            if (string.IsNullOrEmpty(address))
            {
                address = _item?.Sender?.Address ?? _item?.SendUsingAccount?.SmtpAddress;
            }

            return address;
        }

        #region Mail Item Events --------------------------------------------
        private void OnCustomPropertyChange(string name)
        {
            // Only this named custom property refreshes the attachment view; null names and other
            // properties are ignored.
            if (name?.Equals("SDXWKS-QUICKSHARE-LINKS") == true)
            {
                _attachmentsViewModel?.Update();
            }
        }

        private void OnItemWrite(ref bool cancel)
        {
            // Makes sure an opinion context id is stored whenever the item is written; it never
            // cancels the write.
            var opinionId = _item.PropertyAccessor.GetOpinionContextId();
            if (opinionId == null)
            {
                _item.PropertyAccessor.SetOpinionContextId(Id);
            }
        }

        private void OnItemOpen(ref bool cancel)
        {
            // For unsent items it loads the DEM engine with a fixed file name and wraps the
            // attachments before Opening handlers run.
            if (!IsSent)
            {
                _demEngineLoader.LoadEngineForAttachment("dummy.txt");
                _attachmentsViewModel.WrapAttachments(_item.Attachments);
            }

            var e = new CancelEventArgs(cancel);
            Opening?.Invoke(this, e);
            cancel = e.Cancel;
        }

        public string BuildMimeHeader()
        {
            // Headers come from the property accessor that PropertyAccessorFinder locates for this
            // wrapper.
            var headers = MimeHeaderBuilder.Create(PropertyAccessorFinder.Find(this))
                .WithAipHeaders()
                .WithReferencesHeaders()
                .WithInReplyToHeaders();

            return headers.Build();
        }

        /// <summary>
        /// Sets cancel to true to stop Outlook's own send. With no Sending subscriber, the incoming
        /// cancel value is kept. Otherwise validation decides: a cancelled validation gives true,
        /// an anonymous send gives false so Outlook sends natively, a validation fault shows a
        /// dialog and gives true, and any other result comes from the pipeline.
        /// </summary>
        private void OnItemSend(ref bool cancel)
        {
            bool pipelineCancelResult = cancel;
            Globals.SwitchAddin.Trace(AddinEventIds.StartedSendingMail);
            var elapsed = Timed.Execute(() =>
            {
                if (IsInlineRepsonse)
                {
                    _attachmentsViewModel.WrapAttachments(_item.Attachments);
                }

                if (Sending == null)
                {
                    return;
                }

                IsSendPressed = true;

                RetrieveEmailJourney().SetEmailDetails(_policyProvider.ShouldPutSubject() ? Subject : "-#-",
                    RetrieveFromAddress());
                RetrieveEmailJourney().SendEmailClicked();
                // Categories are captured when send is pressed, for use during the pipeline run.
                OutlookCategories =
                    CategoriesAbstraction.CreateFromCategories(Globals.SwitchAddin.Application.Session.Categories);

                // Installs a Windows Forms synchronization context on this thread, so work that
                // captures SynchronizationContext.Current posts back to the UI message loop.
                SynchronizationContext.SetSynchronizationContext(
                    new WindowsFormsSynchronizationContext());

                pipelineCancelResult = MailContext.ValidateForSend().Map(r =>
                        r.IsCancelled ? true : (r.SendAnonymously ? false : SendWithPipeline()),
                    ShowValidationFailedDialog);
            });

            cancel = pipelineCancelResult;

            // The analytics session is disposed only when Outlook will go on with the item.
            if (!cancel)
            {
                AnalyticsContext.DisposeSession(_item);
            }
            Globals.SwitchAddin.Trace(AddinEventIds.FinishedSendingMailTimed, elapsed, cancel);
        }

        /// <summary>
        /// Always returns true so a validation fault cancels the send.
        /// </summary>
        private bool ShowValidationFailedDialog(Fault fault)
        {
            Globals.SwitchAddin.TraceFault(fault);
            _dialogMessageCoordinator.ShowFault(fault);
            return true;
        }

        private bool SendWithPipeline()
        {
            var cancelled = false;
            // Inline responses use the explorer window as the dialog parent, and inspectors their
            // own window.
            var hwnd = IsInlineRepsonse
                ? new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveExplorer()).Handle
                : new OutlookWin32Window(Globals.SwitchAddin.Application.ActiveInspector()).Handle;
            
            MailContext.WithDialogParent(hwnd).WithFinalAttachments(GetFinalAttachments().ToArray()).SendMail()
                .Match(
                    success => cancelled = HandleSuccessSend(success),
                    failed => cancelled = HandleFailedSend(failed));

            return cancelled;
        }

        /// <summary>
        /// Collects wrappers for attachments still on the item. Any tracked attachment that no
        /// longer appears is removed from the compose context and the view model. The loop runs
        /// backwards because Remove shrinks the list being indexed.
        /// </summary>
        private IEnumerable<SdxAttachmentWrapperAbstraction> GetFinalAttachments()
        {
            var final = new List<SdxAttachmentWrapperAbstraction>();

            foreach (Attachment attachment in _item.Attachments)
            {
                var wrapper = AttachmentsViewModel.GetWrapperForAttachment(attachment);
                if (wrapper != null)
                {
                    final.Add(SdxAttachmentWrapperAbstraction.CreateForWrapper(wrapper));
                }
            }

            for (int index = AttachmentsViewModel.Attachments.Count - 1; index >= 0; index--)
            {
                if (final.All(x => x.Id != AttachmentsViewModel.Attachments[index].Id))
                {
                    MailContext.RemoveAttachment(SdxAttachmentWrapperAbstraction.CreateForWrapper(AttachmentsViewModel.Attachments[index]));
                    _attachmentsViewModel.Remove(AttachmentsViewModel.Attachments[index].Item as Attachment);
                }
            }

            return final;
        }

        private bool HandleFailedSend(CancelResult result)
        {
            // Resets the flag so attachment tracking and draft logging resume for continued
            // editing.
            IsSendPressed = false;
            
            if (result.ErrorDialogResult != null)
            {
                // The description is looked up as a resource key; when the looked-up text starts
                // with "$", the raw description is shown instead.
                var description =  _obrabexFileReader[result.ErrorDialogResult.Description];
                if (description.StartsWith("$"))
                {
                    description = result.ErrorDialogResult.Description;
                }
                
                _dialogMessageCoordinator.ShowError(_obrabexFileReader[result.ErrorDialogResult.Title], description);
            }

            return true;
        }

        private bool HandleSuccessSend(SuccessResult success)
        {
            // Returns true only when some operation completed with code 300, which cancels
            // Outlook's native send; otherwise false lets Outlook send the item.
            var wasUpsell = success.PipelineResult.OperationResults.Any(x => x.CompletionState.Code == 300);
            // Publishing runs on a separate thread while the success analytics are recorded on the
            // calling thread.
            var thread = new Thread(() =>
            {
                _mediator.Publish(new SendPipelineSuccessfulMessage
                {
                    EmailJourney = _emailJourney,
                    SdxItemWrapperAbstraction = MailContext.MailItem as ISdxItemWrapperAbstraction,
                    Result = success.PipelineResult,
                    ContainerId = MailContext.MailCompositionContainer.ContainerId,
                    EmailIdentifier = _riskBasedProtectionViewModel?.EmailIdentifier ?? string.Empty
                });
            })
            {
                Name = nameof(SdxMailItemWrapper) + "Thread"
            };

            // The apartment must be set before Start; a background thread does not keep the
            // process alive.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            SentSuccessfulEvent();
            return wasUpsell;
        }

        private void SentSuccessfulEvent()
        {
            // EncryptedSwitchMessage is null for forwards, so a forward is always reported as not
            // encrypted.
            RetrieveEmailJourney().SetIsEncrypted(EncryptedSwitchMessage != null);
            RetrieveEmailJourney().SetPackageSize(Size);
            RetrieveEmailJourney().SendEmailSucceeded();
        }

        private void OnItemReplyAll(object response, ref bool cancel)
        {
            var e = new CancelEventArgs(cancel);
            Replying?.Invoke(this, response, e, true);
            cancel = e.Cancel;
        }

        private void OnItemReply(object response, ref bool cancel)
        {
            var e = new CancelEventArgs(cancel);
            Replying?.Invoke(this, response, e, false);
            cancel = e.Cancel;
        }

        private void OnItemForward(object response, ref bool cancel)
        {
            var e = new CancelEventArgs(cancel);
            Forwarding?.Invoke(this, response, e, false);
            cancel = e.Cancel;
        }
        #endregion Mail Item Events

        #region IMailItemProperties
        public void Save()
        {
            _item.Save();
        }

        public void Display()
        {
            _item.Display(false);
        }


        public void Send()
        {
            _item.Send();
        }

        /// <summary>
        /// Wraps a copy of the item, copies the validity window, hard-deletes the original,
        /// displays the copy, sets its label (saving the draft) and sends it. Only COM errors are
        /// caught and shown; other exceptions propagate.
        /// </summary>
        public void SendCopy()
        {
            try
            {
                var copy = new SdxMailItemWrapper(_mediaInfoProvider, _session, _policyProvider).WithItem(_item.Copy());
                copy.NotAfterUtc = NotAfterUtc;
                copy.NotBeforeUtc = NotBeforeUtc;
                MailItemExtensions.HardDelete(_item);
                copy.Display();
                copy.ClassificationId = ClassificationId;
                copy.Send();
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                _dialogMessageCoordinator.ShowError(_obrabexFileReader["ErrorSending"], _obrabexFileReader["ErrorForwardingMemberNotFoundInline"]);
            }
        }

        public void SetHeader(string header, string value)
        {
            var accssor = _item.PropertyAccessor;
            // Writes the value under a fixed named-property namespace followed by the header name,
            // then releases the accessor.
            accssor.SetProperty("http://schemas.microsoft.com/mapi/string/{00020386-0000-0000-c000-000000000046}/" + header, value);
            if (Marshal.IsComObject(accssor)) Marshal.ReleaseComObject(accssor);
        }

        public void SetUseTnef(bool value)
        {
            var accssor = _item.PropertyAccessor;
            accssor.SetProperty("http://schemas.microsoft.com/mapi/id/{00062008-0000-0000-C000-000000000046}/8582000B", value);
            if (Marshal.IsComObject(accssor)) Marshal.ReleaseComObject(accssor);
        }

        public void SetBodyFormat(int value)
        {
            BodyFormat = (OlBodyFormat)value;
        }

        /// <summary>
        /// Failures to set the icon index are ignored, and the accessor is released either way.
        /// </summary>
        public void SetIconIndex()
        {
            const int ES_ENVELOPED_ICON_INDEX = 0x110;

            var accssor = _item.PropertyAccessor;
            try
            {
                accssor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x10800003", ES_ENVELOPED_ICON_INDEX);
            }
            catch (Exception)
            {
            }
            finally
            {
                Marshal.ReleaseComObject(accssor);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Rewrites all three fields together, so changing one property stores the current values
        /// of the other two as well.
        /// </summary>
        private void SaveSwitchDraft()
        {
            _item.ItemProperties.SetSwitchDraft(new DraftSwitchMessge
            {
                LabelId = ClassificationId,
                NotBefore = NotBeforeUtc,
                NotAfter = NotAfterUtc
            });
        }

        private string RetrieveSenderAddress()
        {
            // Unlike RetrieveFromAddress, exceptions from the address-book lookup are not caught
            // here.
            if (_item.Sender != null)
            {
                return AddressBook.GetSmtpAddress(_item.Sender.Address);
            }

            return RetrieveFromAddress();
        }

        public string RetrieveFromAddress()
        {
            try
            {
                // Any exception while resolving the sender falls back to SenderEmailAddress.
                if (_item.Sender != null)
                {
                    return AddressBook.GetSmtpAddress(_item.Sender.Address);
                }

                return SenderEmailAddress();
            }
            catch (Exception)
            {
                return SenderEmailAddress();
            }
        }

        public SdxPreviewViewModel PreviewViewModel => _previewViewModel;

        public AttachmentsViewModel AttachmentsViewModel => _attachmentsViewModel;

        #endregion


        public void HardDelete()
        {
            _item.HardDelete();
        }

        public string[] ReadPersistentTags()
        {
            // Returns an empty array when nothing is stored under the tag property.
            return StoreInMapi<string[]>.RetrieveItems(_item.PropertyAccessor, "http://schemas.microsoft.com/mapi/proptag/0x7D25001E") ?? Array.Empty<string>();
        }

        public string[] ReadTags()
        {
            return StoreInMapi<string[]>.RetrieveItems(_item.PropertyAccessor, "http://schemas.microsoft.com/mapi/proptag/0x7D22001E") ?? Array.Empty<string>();
        }

        /// <summary>
        /// Tries each source in turn until one gives a non-empty id: the parsed mail properties,
        /// the item extension, a Redemption lookup in the default store, then the same lookup with
        /// the no-cache and best-access flags. Redemption errors are swallowed, so the result may
        /// still be null or empty.
        /// </summary>
        public string GetInternetMessageId()
        {
            const string InternetMessageIdPropertyKey = "http://schemas.microsoft.com/mapi/proptag/0x1035001F";

            var result = MailProperties.FromOutlook(new MailWrapper(_item)).MessageId;
            if (string.IsNullOrEmpty(result))
                result = _item.GetInternetMessageId(MailProperties);

            try
            {
                if (string.IsNullOrEmpty(result))
                    result = RedemptionSession.CreateSession().GetMessageFromDefaultStoreById(_item.EntryID).Fields[InternetMessageIdPropertyKey] as string;
                if (string.IsNullOrEmpty(result))
                    result = RedemptionSession.CreateSession().GetMessageFromDefaultStoreById(_item.EntryID, MAPI_NO_CACHE | MAPI_BEST_ACCESS).Fields[InternetMessageIdPropertyKey] as string;
            }
            catch (Exception)
            {
            }
            return result;
        }

        private IEmailJourney RetrieveEmailJourney()
        {
            try
            {
                // Fetches the journey for this item on every call and caches it. If the lookup
                // throws, the last cached journey is returned, which is null before any success.
                _emailJourney = AnalyticsContext.SessionEntry(Item);

                return _emailJourney;
            }
            catch
            {
                return _emailJourney;
            }
        }

        #region IDisposable ------------------------------------

        /// <summary>
        /// The standard pattern: Dispose(true) and no finalizer run afterwards; the finalizer calls
        /// Dispose(false).
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~SdxMailItemWrapper()
        {
            Dispose(false);
        }
        #endregion

        public void UpdateMapiValue()
        {
            // The only MAPI value updated is the TNEF flag, which is turned off.
            SetUseTnef(false);
        }

        public void AddMapiTags(string[] tags)
        {
            // Tags are stored through the property accessor that PropertyAccessorFinder locates
            // for this wrapper.
            PropertyAccessorFinder.Find(this).StoreTags(tags);
        }

    }
}
