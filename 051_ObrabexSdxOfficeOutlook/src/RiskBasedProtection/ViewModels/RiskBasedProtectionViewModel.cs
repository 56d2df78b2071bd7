/*
 * Keeps a risk-based protection side panel in step with the mail item being composed, and asks a
 * model for a risk opinion whenever the item changes. A compose-change message keyed by Id feeds
 * MailItemChanged. That copies the item's recipients, classification and addresses into
 * properties, sets up a per-email opinion-id container, and then runs GetRbpInfo or Reset.
 * GetRbpInfo stores the returned opinion id on the item and in the store, updates the expansion
 * cache, and hands the newest response to ProcessResponse. ProcessResponse rebuilds groups,
 * suggested friends and protection info on the UI dispatcher. Panel commands edit RecipientsList
 * and report changes back through the messenger, and Cleanup removes the container unless send was
 * pressed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Obrabex.ControlLibraries.SecureMail.Templates;
using Obrabex.Sdx.Office.Outlook.Analytic.Context;
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Mapi;
using Obrabex.Sdx.Office.Outlook.Messages;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.DLExpansion;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Stores;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Stores.Data;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Obrabex.Sdx.Rbp.Client.Models;
using Obrabex.Sdx.Server.Utilities;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using PolicySettings = Obrabex.Libraries.Configuration.PolicySettings;
using SessionManagement = Obrabex.Libraries.SessionManagement;
using PropertyAccessor = Microsoft.Office.Interop.Outlook.PropertyAccessor;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.ViewModels
{
    using Recipient = DataContracts.Recipient;

    internal sealed class RiskBasedProtectionViewModel : ViewModelBase, IRiskBasedProtectionViewModel
    {
        /// <summary>
        /// Upper limit on how many suggested friends from one response are copied into
        /// SuggestedFriends.
        /// </summary>
        private const int SuggestedFriendTake = 5;
        private readonly IMessenger _messenger;
        private readonly PolicySettings.IPreventSettings _preventSettings;
        private readonly IOpinionIdStore _opinionIdStore;
        private readonly IRiskBasedProtectionModel _model;
        private readonly SessionManagement.IEsiSession _session;
        private readonly IExpansionCacheWrapper _expansionCache;
        private readonly IExpansionCacheWriter _expansionCacheWriter;
        private readonly Common.Diagnostics.ITraceSource<AddinEventIds> _traceSource;
        private bool _hasProtectionInfo;
        private bool _hasSuggestedFriends;
        private string _headerText;
        private string _headerToolTip;
        private Guid _id;
        private bool _isError;
        private ModelState _modelState;
        private OpinionRiskLevel _riskLevel;
        private string _sendingFromAddress;
        private string _sendingSenderAddress;
        /// <summary>
        /// Shared by Cleanup and GetRbpInfo, so a response cannot write opinion ids while the
        /// container for the same email is being deleted.
        /// </summary>
        private readonly object _cleanUpLock = new object();
        /// <summary>
        /// Set once Cleanup has deleted the container; a later GetRbpInfo response then skips
        /// storing opinion ids.
        /// </summary>
        private bool _cleanUpComplete;
        /// <summary>
        /// Number of GetRbpInfo calls still in flight; only the call that brings it back to zero
        /// applies its response to the panel.
        /// </summary>
        private int _callCount;

        public RiskBasedProtectionViewModel(IRiskBasedProtectionModel riskBasedProtectionModel,
            IMessenger messenger,
            PolicySettings.IPreventSettings preventSettings,
            IOpinionIdStore opinionIdStore,
            SessionManagement.IEsiSession session,
            IExpansionCacheWrapper expansionCache,
            IExpansionCacheWriter expansionCacheWriter,
            Common.Diagnostics.ITraceSource<AddinEventIds> traceSource)
        {
            _model = riskBasedProtectionModel;
            _messenger = messenger;
            _preventSettings = preventSettings;
            _opinionIdStore = opinionIdStore;
            _session = session;
            _expansionCache = expansionCache;
            _expansionCacheWriter = expansionCacheWriter;
            _traceSource = traceSource;

            // Commands must exist before State is assigned below, because the State setter calls
            // GetRbpInfoCommand.RaiseCanExecuteChanged.
            CreateCommands();
            CreateCollections();

            RiskLevel = OpinionRiskLevel.None;

            State = ModelState.Initialized;
        }

        public ICommand AddRecipientCommand { get; private set; }
        public string ClassificationId { get; set; }
        public bool RbpPanelVisible { get; set; }
        public bool IsSendPressed { get; private set; }
        public bool IsForward { get; set; }

        public bool IsReply { get; set; }
        public long ClassificationSensitivity { get; set; }

        public ICommand CloseSideBarCommand { get; private set; }

        public string ConversationIndex { get; set; }

        public string InReplyTo { get; set; }

        public string DefaultClassificationId { get; set; }

        public string EmailIdentifier { get; set; }
        public RelayCommand GetRbpInfoCommand { get; set; }

        public ObservableCollection<RiskGroupViewModel> Groups { get; private set; }

        public bool HasProtectionInfo
        {
            get { return _hasProtectionInfo; }
            set
            {
                if (_hasProtectionInfo != value)
                {
                    _hasProtectionInfo = value;
                    RaisePropertyChanged(() => HasProtectionInfo);
                }
            }
        }

        public bool HasSuggestedFriends
        {
            get { return _hasSuggestedFriends; }
            set
            {
                if (_hasSuggestedFriends != value)
                {
                    _hasSuggestedFriends = value;
                    RaisePropertyChanged(() => HasSuggestedFriends);
                }
            }
        }

        public string HeaderText
        {
            get { return _headerText; }
            set
            {
                if (_headerText != value)
                {
                    _headerText = value;
                    RaisePropertyChanged(() => HeaderText);
                }
            }
        }

        public string HeaderToolTip
        {
            get { return _headerToolTip; }
            set
            {
                if (_headerToolTip != value)
                {
                    _headerToolTip = value;
                    RaisePropertyChanged(() => HeaderToolTip);
                }
            }
        }

        /// <summary>
        /// Id is the messenger token for compose-change messages, so the setter unregisters under
        /// the old Id and registers again under the new one.
        /// </summary>
        public Guid Id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    UnregisterEvents();
                    _id = value;
                    RegisterEvents();
                }
            }
        }

        public ICommand IgnoreRecipientCommand { get; private set; }

        public bool IsError
        {
            get { return _isError; }
            set
            {
                if (_isError != value)
                {
                    _isError = value;
                    RaisePropertyChanged(() => IsError);
                }
            }
        }

        public ICommand ProtectionInfoActionCommand { get; private set; }

        public ObservableCollection<ProtectionInformationViewModel> ProtectionInformation { get; private set; }

        public ICommand RecipientActionCommand { get; private set; }

        public List<Recipient> RecipientsList { get; set; }

        public OpinionRiskLevel RiskLevel
        {
            get { return _riskLevel; }
            set
            {
                if (_riskLevel != value)
                {
                    _riskLevel = value;
                    RaisePropertyChanged(() => RiskLevel);
                }
            }
        }

        /// <summary>
        /// Unlike the bound properties above, this setter raises no property-changed notification;
        /// the value is only read when building opinion requests.
        /// </summary>
        public string SendingFromAddress
        {
            get { return _sendingFromAddress; }
            set
            {
                if (_sendingFromAddress != value)
                {
                    _sendingFromAddress = value;
                }
            }
        }

        public string SendingSenderAddress
        {
            get { return _sendingSenderAddress; }
            set
            {
                if (_sendingSenderAddress != value)
                {
                    _sendingSenderAddress = value;
                }
            }
        }

        public string Subject { get; private set; }
        public string Body { get; private set; }

        public PropertyAccessor PropertyAccessor { get; private set; }

        public IEmailJourney EmailJourney { get; private set; }

        /// <summary>
        /// Each state change also refreshes whether GetRbpInfoCommand can execute, then notifies
        /// bindings.
        /// </summary>
        public ModelState State
        {
            get { return _modelState; }
            set
            {
                if (_modelState != value)
                {
                    _modelState = value;
                    GetRbpInfoCommand.RaiseCanExecuteChanged();
                    RaisePropertyChanged(() => State);
                }
            }
        }

        public ObservableCollection<OpinionSuggestedFriend> SuggestedFriends { get; private set; }

        public string MessageClass { get; set; }

        /// <summary>
        /// Adds one view model for each title in addedGroups. When that title belongs to the first
        /// group of the response, it goes to the top of Groups; otherwise it is appended. Null
        /// addedGroups adds nothing. The lookups assume every added title is present in groups.
        /// </summary>
        private void AddNewGroups(ICollection<OpinionRiskGroup> groups, List<string> addedGroups)
        {
            if (addedGroups != null)
            {
                foreach (string addedGroup in addedGroups)
                {
                    if (groups.First().Title == addedGroup)
                    {
                        Groups.Insert(0,
                            groups.First(g => g.Title == addedGroup).ToViewModel());
                    }
                    else
                    {
                        Groups.Add(groups.First(g => g.Title == addedGroup).ToViewModel());
                    }
                }
            }
        }

        /// <summary>
        /// Splits added recipients between the visible and hidden lists using the group's
        /// DisplayCount, where null means unlimited. For example, with DisplayCount 3, two visible
        /// and three added, the first is shown (2 &lt; 3) and the other two are hidden. If
        /// DisplayCount is 0, or the group already showed more than DisplayCount, every added
        /// recipient is shown.
        /// </summary>
        private void AddNewRecipients(List<OpinionRecipient> addedRecipients, OpinionRiskGroup syncGroup)
        {
            if (addedRecipients != null && addedRecipients.Any())
            {
                RiskGroupViewModel groupToUpdate = Groups.First(g => g.Title == syncGroup.Title);
                var displayCount = syncGroup.DisplayCount ?? int.MaxValue;
                bool exceedCount = displayCount == 0 || groupToUpdate.Recipients.Count > displayCount;
                foreach (OpinionRecipient newRecipient in addedRecipients)
                {
                    if (((displayCount == 0) || (groupToUpdate.Recipients.Count < displayCount)) || exceedCount)
                    {
                        groupToUpdate.Recipients.Add(newRecipient.ToViewModel());
                    }
                    else
                    {
                        groupToUpdate.HiddenRecipients.Add(newRecipient.ToViewModel());
                    }
                }

                // Recomputed after adding so the "more" indicator matches the hidden list.
                groupToUpdate.HasHiddenRecipients = groupToUpdate.HiddenRecipients.Any();
            }
        }

        /// <summary>
        /// Adds the suggested address as a To recipient only when no existing recipient has the
        /// same SMTP string (exact, case-sensitive match), and notifies listeners of the new list.
        /// </summary>
        private void AddRecipient(OpinionSuggestedFriend suggestedFriend)
        {
            if (RecipientsList.All(r => r.Smtp != suggestedFriend.Address))
            {
                RecipientsList.Add(new Recipient
                {
                    Smtp = suggestedFriend.Address,
                    RecipientType = DataContracts.RecipientType.To
                });

                SendRecipientsChangedMessage();
            }

            //When user adds the suggested friend, remove it from the suggested friend list.
            IgnoreRecipient(suggestedFriend);
        }

        /// <summary>
        /// Collections are created once and kept for the view model's lifetime; later updates clear
        /// and refill them instead of replacing them, so bindings stay attached.
        /// </summary>
        private void CreateCollections()
        {
            Groups = new ObservableCollection<RiskGroupViewModel>();
            ProtectionInformation = new ObservableCollection<ProtectionInformationViewModel>();
            SuggestedFriends = new ObservableCollection<OpinionSuggestedFriend>();
            RecipientsList = new List<Recipient>();
        }

        private void CreateCommands()
        {
            AddRecipientCommand = new DelegateCommand(
                o => AddRecipient(o as OpinionSuggestedFriend), o => true);

            // The async lambda runs as a fire-and-forget handler. GetRbpInfo catches its own
            // exceptions and resets State in finally.
            GetRbpInfoCommand = new RelayCommand(async () => await GetRbpInfo());

            IgnoreRecipientCommand = new DelegateCommand(
                o => IgnoreRecipient(o as OpinionSuggestedFriend), o => true);

            RecipientActionCommand = new DelegateCommand(
                o => RecipientAction(o as RiskGroupRecipientViewModel), o => true);

            ProtectionInfoActionCommand = new DelegateCommand(
                o => ProtectionInfoAction(o as ProtectionInformationViewModel), o => true);

            // Closing the side bar only sends a hide message for this Id; panel content is left as
            // is.
            CloseSideBarCommand = new DelegateCommand(
                o => _messenger.Send(new RbpVisibilityChangeMessage(new RbpVisibilityEvent(Id, false))), o => true);
        }

        /// <summary>
        /// Runs once per EmailIdentifier: it seeds the store with any opinion ids already saved on
        /// the item, so later responses append to them.
        /// </summary>
        private void InitializeContainer()
        {
            if (_opinionIdStore.ContainerExists(EmailIdentifier))
            {
                return;
            }

            List<string> existingOpinions = new List<string>();
            try
            {
                IEnumerable<string> opinions = PropertyAccessor.GetOpinionIds();
                if (opinions == null)
                {
                    // A null property is turned into an exception so that both a missing and a
                    // null property go through the trace in the catch block.
                    throw new Exception("'existingOpinions' property is null");
                }

                if (opinions.Any())
                {
                    existingOpinions.AddRange(opinions);
                }
            }
            catch
            {
                _traceSource.Trace(AddinEventIds.OpinionsPropertyMissingOnInitialization, EmailIdentifier);
            }
            finally
            {
                // In finally, so the container is created even when reading fails, with an empty
                // list in that case.
                _opinionIdStore.Add(EmailIdentifier, existingOpinions);
            }
        }

        /// <summary>
        /// Stops listening for compose changes under the current Id, then deletes the opinion
        /// container unless send was pressed. When send was pressed the container is kept for the
        /// outgoing message.
        /// </summary>
        public void Cleanup()
        {
            _messenger.Unregister<ComposeChangeMessage>(this, Id);
            lock(_cleanUpLock)
            {
                if (!IsSendPressed && _opinionIdStore.ContainerExists(EmailIdentifier))
                {
                    // The flag is set under the same lock GetRbpInfo holds when storing ids. A
                    // response that arrives after this point therefore sees the container gone and
                    // returns before writing.
                    _cleanUpComplete = true;
                    _opinionIdStore.Delete(EmailIdentifier);
                }
            }
            base.Cleanup();
        }

        /// <summary>
        /// Requests an opinion for the current recipients and stores it on the item and in the
        /// store, but only the last overlapping call updates the panel. For example, calls A and B
        /// start (count 2); A finishes and decrements to 1, so it is not shown; B decrements to 0
        /// and its response is shown.
        /// </summary>
        private async Task GetRbpInfo()
        {
            Interlocked.Increment(ref _callCount);
            // Records whether the success path already decremented the count, so the catch block
            // does not decrement a second time when a later step throws.
            var decremented = false;
            var watch = Stopwatch.StartNew();
            try
            {
                State = ModelState.Loading;
                // The expansion context is built from the same recipients and sender addresses as
                // the request; the callback below lets it update the outgoing request before it is
                // sent.
                var expansionContext = _expansionCache.CreateContext(
                    CreateExpansionContextParameters.Create(
                        RecipientBuilder.CreateFrom(RecipientsList).Build(),
                                                        _session.Policies().GetDemPolicy(),
                                                        SendingFromAddress,
                                                        SendingSenderAddress,
                                                        _traceSource));
                var originalRecipients = PropertyAccessor.RetrieveMapiJson().OriginalRecipients;
                var response = await _model.GetRbpOpinion(RecipientsList, SendingFromAddress, SendingSenderAddress,
                    ClassificationId, DefaultClassificationId, EmailIdentifier, ConversationIndex, InReplyTo, ClassificationSensitivity, Subject,
                    EmailRbpContextBuilder.Create().WithDetailsRequired(RbpPanelVisible).WithForward(IsForward)
                        .WithReply(IsReply).WithSent(IsSendPressed)
                        .Build(), originalRecipients, MessageClass, r =>
                        {
                            expansionContext.UpdateRequest(r);
                        });
                watch.Stop();
                if (response != null)
                {
                    _traceSource.Trace(AddinEventIds.GetOpinionResponseFinished, response.RiskLevel,
                                       string.Join(";", response.Tags.Select(e => e.Name)),
                                       response.OpinionId);

                    EmailJourney.AddRbpCallContext(RbpCallAnalytics.FromRbpResponse(response, watch.ElapsedMilliseconds));
                    EmailJourney.RbpCall(response.OpinionId);
                    
                    lock(_cleanUpLock)
                    {
                        // Cleanup already deleted this email's container, so nothing is written to
                        // the item. The finally block still sets State to Loaded.
                        if (_cleanUpComplete)
                        {
                            return;
                        }
                        // Appends the new opinion id to the ids on the item, retrying once. If
                        // both tries fail, the item falls back to holding only the new id.
                        SetOpinionIds(SetOpinionIdsToExisting,
                                      SetNewOpinionIds,
                                      response.OpinionId,
                                      1);
                        PropertyAccessor.SetOpinionContextId(Guid.Parse(EmailIdentifier));
                    }
                    
                    // Re-read after the opinion ids were set, so the classification is written on
                    // top of the current stored data.
                    PutMessageInformation mapiInfo = PropertyAccessor.RetrieveMapiJson();
                    mapiInfo.Classification = new Classification
                    {
                        DefaultLabelId = DefaultClassificationId,
                        SelectedLabelId = ClassificationId,
                        Sensitivity = (int)ClassificationSensitivity
                    };
                    
                    PropertyAccessor.StoreUpdateMapiData(mapiInfo);

                    // Lets the expansion cache take in the opinion; it is persisted only when that
                    // leaves it dirty.
                    expansionContext.ProcessOpinion(response);
                    expansionContext.Apply(null);
                    if (_expansionCache.IsDirty)
                    {
                        _expansionCacheWriter.Write(_expansionCache);
                    }
                    
                    decremented = true;
                    // Only the newest outstanding call clears the error flag and refreshes the
                    // panel; older responses are still stored and traced, but not displayed.
                    if (Interlocked.Decrement(ref _callCount) == 0)
                    {
                        IsError = false;
                        ProcessResponse(response);
                    }
                    
                }
                else
                {
                    // A null response counts as a failed call: it is traced, recorded in the
                    // journey, removed from the in-flight count, and the panel is hidden.
                    _traceSource.Trace(AddinEventIds.GetOpinionResponseIsEmpty);
                    EmailJourney.AddRbpCallContext(RbpCallAnalytics.FromReason(AddinEventIds.GetOpinionResponseIsEmpty.ToString(), watch.ElapsedMilliseconds));
                    EmailJourney.RbpCallFailed();
                    Interlocked.Decrement(ref _callCount);
                    SetErrorState();
                }
            }
            catch (Exception e)
            {
                _traceSource.Trace(AddinEventIds.RbpRequestError1, e);
                watch.Stop();
                EmailJourney.AddRbpCallContext(RbpCallAnalytics.FromException(e, watch.ElapsedMilliseconds));
                EmailJourney.RbpCallFailed();
                if (!decremented)
                {
                    Interlocked.Decrement(ref _callCount);
                }
                SetErrorState();
            }
            finally
            {
                // Runs on every path, including the early return after cleanup, so the loading
                // state never sticks. It also asks the ribbon to refresh.
                State = ModelState.Loaded;
                _messenger.Send(new RibbonInvalidateMessage());
            }
        }

        /// <summary>
        /// Calls operation, and on failure calls itself with retryCount reduced by one. Once the
        /// count reaches zero, it traces and runs failureOperation instead. With retryCount 1 that
        /// means two tries of operation and then one of failureOperation. A failure in
        /// failureOperation is only traced.
        /// </summary>
        private void SetOpinionIds(Action<string> operation,
                                   Action<string> failureOperation,
                                   string opinionId,
                                   int retryCount)
        {
            try
            {
                operation(opinionId);
            }
            catch (Exception exception)
            {
                if (retryCount > 0)
                {
                    _traceSource.Trace(AddinEventIds.FailedToSetOpinionIdsToExistingProperty,
                                       retryCount,
                                       EmailIdentifier,
                                       opinionId,
                                       exception.Message);
                    SetOpinionIds(operation, failureOperation, opinionId, --retryCount);
                }
                else
                {
                    try
                    {
                        _traceSource.Trace(AddinEventIds.FailedToSetOpinionIdsToExistingProperty,
                                           retryCount,
                                           EmailIdentifier,
                                           opinionId,
                                           exception.Message);
                        failureOperation(opinionId);
                    }
                    catch (Exception ex)
                    {
                        _traceSource.Trace(AddinEventIds.FailedToSetNewOpinionIds,
                                           EmailIdentifier,
                                           opinionId,
                                           ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the ids saved on the item, adds the new one, lets the store merge them, and writes
        /// the store's resulting list back to the item. A null list throws, which moves
        /// SetOpinionIds on to its retry or fallback.
        /// </summary>
        private void SetOpinionIdsToExisting(string opinionId)
        {
            List<string> opinionIds = PropertyAccessor.GetOpinionIds()?.ToList();
            if (opinionIds == null)
            {
                throw new Exception("'opinionIds' property is null");
            }

            // mutate
            opinionIds.Add(opinionId);

            OpinionContainer opinionContainerData = _opinionIdStore.Update(EmailIdentifier, opinionIds);
            PropertyAccessor.SetOpinions(opinionContainerData.OpinionIds);
        }

        /// <summary>
        /// Fallback when the item's ids cannot be read: the store and the item are both reset to
        /// hold only the new id.
        /// </summary>
        private void SetNewOpinionIds(string opinionId)
        {
            //store only one - new value
            OpinionContainer opinionContainerData = _opinionIdStore.Update(EmailIdentifier, new List<string> { opinionId });
            PropertyAccessor.SetOpinions(opinionContainerData.OpinionIds);
        }

        /// <summary>
        /// Removing an item that is not in the list does nothing; the flag is recomputed either
        /// way.
        /// </summary>
        private void IgnoreRecipient(OpinionSuggestedFriend suggestedFriend)
        {
            SuggestedFriends.Remove(suggestedFriend);
            HasSuggestedFriends = SuggestedFriends.Any();
        }

        /// <summary>
        /// Handles a compose change by copying the message state into properties and then either
        /// requesting an opinion or clearing the panel. A null content skips the copy and acts on
        /// the recipients already held.
        /// </summary>
        private void MailItemChanged(MailItemChangeEvent content)
        {
            if (content != null)
            {
                // Must run before RecipientsList is replaced below, because it compares the old
                // list with the incoming one.
                SendRecipientsChangedAnalytic(content.Wrapper, RecipientsList, content.Recipients);
                if (content.Wrapper is IRiskBasedProtection riskBasedProtection)
                {
                    RbpPanelVisible = riskBasedProtection.SidePanelVisible;
                }

                if (content.Wrapper is ISdxItemWrapper wrapper)
                {
                    IsReply = wrapper.IsReply;
                    IsForward = wrapper.IsForward;
                    IsSendPressed = wrapper.IsSendPressed;
                }

                ClassificationId = content.ClassificationId;
                DefaultClassificationId = content.DefaultClassificationId;
                RecipientsList = content.Recipients.ToList();
                ClassificationSensitivity = content.ClassificationSensitivity;
                ConversationIndex = content.ConversationIndex;
                InReplyTo = content.InReplyTo;
                EmailIdentifier = content.EmailIdentifier;
                SendingFromAddress = content.SendingFromAddress;
                SendingSenderAddress = content.SendingSenderAddress;
                Subject = content.Subject;
                Body = content.Body;
                PropertyAccessor = content.PropertyAccessor;
                MessageClass = content.MessageClass;
                // Without a wrapper, EmailJourney keeps the value from an earlier change. On the
                // first change, the call below needs it to be set already.
                if (content.Wrapper != null)
                {
                    EmailJourney = AnalyticsContext.SessionEntry(content.Wrapper.Item);
                }
                EmailJourney.SetRbpAnalytics(RbpAnalytics.FromId(content.EmailIdentifier));
                // Runs after EmailIdentifier and PropertyAccessor are updated, since it uses both.
                InitializeContainer();
            }

            // An empty recipient list clears the panel instead of requesting an opinion.
            if (RecipientsList.Any())
            {
                GetRbpInfoCommand.Execute(null);
            }
            else
            {
                Reset();
            }
        }

        /// <summary>
        /// Reports recipient changes by SMTP address. If any were added, only the additions are
        /// reported and removals in the same change are not. For example, old {a, b} and new {b, c}
        /// reports c as added and nothing removed. Additions are reported through the UI
        /// dispatcher; removals are reported on the calling thread.
        /// </summary>
        private void SendRecipientsChangedAnalytic(ISdxWrapper wrapper, IEnumerable<Recipient> currentRecipients, IEnumerable<Recipient> newRecipients)
        {
            var existingEmails = currentRecipients.Select(e => e.Smtp).ToList();
            var newEmails = newRecipients.Select(e => e.Smtp).ToList();

            var addedRecipients = newEmails.Except(existingEmails).ToList();

            if (addedRecipients.Any())
            {
                addedRecipients.ForEach(email =>
                {
                    DispatcherHelper.UIDispatcher.Invoke(() =>
                        AnalyticsContext.SessionEntry(wrapper.Item).RecipientAdded(email));
                });
            }
            else
            {
                var removedRecipients = existingEmails.Except(newEmails).ToList();
                removedRecipients.ForEach(removeEmail =>
                {
                    AnalyticsContext.SessionEntry(wrapper.Item).RecipientRemoved(removeEmail);
                });
            }
        }

        /// <summary>
        /// Asks the compose window, through the messenger, to move every current recipient to Bcc;
        /// RecipientsList itself is not changed here.
        /// </summary>
        private void MoveAllToBcc()
        {
            _messenger.Send(new MoveAllRecipientsToBccMessage(new MoveAllRecipientsToBccEvent(Id, RecipientsList)));
        }

        /// <summary>
        /// Applies a response to the bound collections on the UI dispatcher, because they are
        /// ObservableCollections watched by the view.
        /// </summary>
        private void ProcessResponse(GetOpinionResponse response)
        {
            if (response == null)
            {
                return;
            }

            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                SuggestedFriends.Clear();
                ProtectionInformation.Clear();
                RiskLevel = response.RiskLevel;

                HeaderText = response.HeaderText?.Text;
                HeaderToolTip = response.HeaderText?.ToolTip;

                // Groups are only synchronised when the response has recipients; otherwise the
                // groups from the previous response stay on screen.
                if (response.Recipients.EmptyIfNull().Any())
                {
                    UpdateGroups(response.Recipients);
                }

                // Keeps at most SuggestedFriendTake suggestions, in response order.
                response.SuggestFriends?.Take(SuggestedFriendTake).ForEach(x => SuggestedFriends.Add(x));
                response.ProtectionInformation?.ForEach(x => ProtectionInformation.Add(x.ToViewModel()));

                HasSuggestedFriends = SuggestedFriends.Any();
                HasProtectionInfo = ProtectionInformation.Any();

                _traceSource.Trace(AddinEventIds.SendBarVisibilityStateMessage);
                SetBarVisibilityState();
            });
        }

        /// <summary>
        /// Any action type other than None or AllToBcc throws ArgumentOutOfRangeException.
        /// </summary>
        private void ProtectionInfoAction(ProtectionInformationViewModel protectionInformation)
        {
            switch (protectionInformation.ActionType)
            {
                case OpinionProtectionInformationActionType.None:
                    break;
                case OpinionProtectionInformationActionType.AllToBcc:
                    MoveAllToBcc();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Delete and Replace are recorded in analytics before the recipient list is edited;
        /// unknown action types throw ArgumentOutOfRangeException.
        /// </summary>
        private void RecipientAction(RiskGroupRecipientViewModel recipient)
        {
            switch (recipient.ActionType)
            {
                case OpinionRecipientActionType.None:
                    break;
                case OpinionRecipientActionType.Delete:
                    AnalyticsContext.SessionEntry().RbpPanelRemoveRecipient(recipient.EmailAddress);
                    RemoveRecipient(recipient.EmailAddress);
                    break;
                case OpinionRecipientActionType.Replace:
                    AnalyticsContext.SessionEntry().RbpPanelReplaceRecipient(recipient.EmailAddress);
                    ReplaceRecipient(recipient.EmailAddress, recipient.ActionParameter);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void RegisterEvents()
        {
            // Subscribes under the Id token, so only compose changes for this item reach
            // MailItemChanged.
            _messenger.Register<ComposeChangeMessage>(this, Id,
                msg =>
                {
                    MailItemChanged(msg.Content);
                }, false);
        }

        /// <summary>
        /// Each title comes from the current Groups, so the First lookup finds a match.
        /// </summary>
        private void RemoveOrphanedGroups(List<string> missingGroups)
        {
            foreach (string missingGroup in missingGroups)
            {
                Groups.Remove(Groups.First(g => g.Title == missingGroup));
            }
        }

        /// <summary>
        /// Skips the call when the group is no longer shown or when there is nothing to remove.
        /// </summary>
        private void RemoveOrphanedRecipients(List<RiskGroupRecipientViewModel> missingRecipients,
                                              OpinionRiskGroup syncGroup)
        {
            var recipientsGroup = Groups.FirstOrDefault(g => g.Title == syncGroup.Title);
            if (missingRecipients != null && recipientsGroup != null)
            {
                foreach (RiskGroupRecipientViewModel missingRecipient in missingRecipients)
                {
                    recipientsGroup.RemoveRecipient(missingRecipient.EmailAddress);
                }
            }
        }

        /// <summary>
        /// Removes the address from the panel groups and from RecipientsList, ignoring case. It
        /// then always notifies listeners, even when the address was not in the list.
        /// </summary>
        private void RemoveRecipient(string emailAddress)
        {
            RemoveRecipientFromAdviceGroups(emailAddress);
            if (RecipientsList.Any(r => r.Smtp.Equals(emailAddress, StringComparison.OrdinalIgnoreCase)))
            {
                RecipientsList.RemoveAll(r => r.Smtp.Equals(emailAddress, StringComparison.OrdinalIgnoreCase));
            }

            SendRecipientsChangedMessage();
        }

        /// <summary>
        /// Removes the first visible match (ignoring case) from each group. If that leaves a group
        /// below its DisplayCount, the first hidden recipient is moved up to fill the slot. For
        /// example, DisplayCount 3 with 3 shown and 2 hidden becomes 3 shown and 1 hidden. A second
        /// pass then drops groups with no visible recipients.
        /// </summary>
        private void RemoveRecipientFromAdviceGroups(string emailAddress)
        {
            // Iterates over a copy so later changes to Groups do not disturb the loop.
            foreach (RiskGroupViewModel group in Groups.ToList())
            {
                if (group.Recipients.Any(r => r.EmailAddress.Equals(emailAddress, StringComparison.OrdinalIgnoreCase)))
                {
                    group.Recipients.Remove(
                        group.Recipients.First(x => x.EmailAddress.Equals(emailAddress, StringComparison.OrdinalIgnoreCase)));
                    if (group.DisplayCount > 0 && group.Recipients.Count < group.DisplayCount && group.HasHiddenRecipients)
                    {
                        var recipientToShow = group.HiddenRecipients.First();
                        group.Recipients.Add(recipientToShow);
                        group.HiddenRecipients.Remove(recipientToShow);
                        group.HasHiddenRecipients = group.HiddenRecipients.Any();
                    }
                }
            }

            foreach (RiskGroupViewModel group in Groups.ToList())
            {
                if (!group.Recipients.Any())
                {
                    Groups.Remove(group);
                }
            }
        }

        /// <summary>
        /// Rewrites every matching SMTP address in RecipientsList (ignoring case) to the new
        /// address. Listeners are only notified when a match was found.
        /// </summary>
        private void ReplaceRecipient(string emailAddress, string newEmailAddress)
        {
            RemoveRecipientFromAdviceGroups(emailAddress);
            if (RecipientsList.Any(r => r.Smtp.Equals(emailAddress, StringComparison.OrdinalIgnoreCase)))
            {
                RecipientsList.Where(r => r.Smtp.Equals(emailAddress, StringComparison.OrdinalIgnoreCase))
                    .ForEach(r => r.Smtp = newEmailAddress);
                SendRecipientsChangedMessage();
            }
        }

        /// <summary>
        /// Clears the panel on the UI dispatcher. The bar is hidden only when prevention is not
        /// enforced, so an enforced panel stays open with nothing in it.
        /// </summary>
        private void Reset()
        {
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                Groups.Clear();
                SuggestedFriends.Clear();
                ProtectionInformation.Clear();
                RiskLevel = OpinionRiskLevel.None;

                if (!_preventSettings.EnforcePrevent)
                {
                    _messenger.Send(new RbpVisibilityChangeMessage(new RbpVisibilityEvent(Id, false)));
                }
                
                _messenger.Send(new RibbonInvalidateMessage());
            });
        }

        private void SendRecipientsChangedMessage()
        {
            _messenger.Send(new RecipientsChangedMessage(new RbpRecipientChangeEvent(Id, RecipientsList)));
        }

        /// <summary>
        /// A None risk level always hides the bar. Any other level shows it only when prevention is
        /// enforced; otherwise no visibility message is sent and the bar keeps its current state.
        /// </summary>
        private void SetBarVisibilityState()
        {
            if (RiskLevel == OpinionRiskLevel.None)
            {
                //Always close the bar
                _messenger.Send(new RbpVisibilityChangeMessage(new RbpVisibilityEvent(Id, false)));
            }
            else if (_preventSettings.EnforcePrevent)
            {
                //Only open when enforced when there is an opinion
                _messenger.Send(new RbpVisibilityChangeMessage(new RbpVisibilityEvent(Id, true)));
            }
        }

        /// <summary>
        /// Failure leaves the collections from the last successful response in place, but resets
        /// the risk level and hides the bar.
        /// </summary>
        private void SetErrorState()
        {
            RiskLevel = OpinionRiskLevel.None;
            IsError = true;
            _messenger.Send(new RbpVisibilityChangeMessage(new RbpVisibilityEvent(Id, false)));
        }

        /// <summary>
        /// Updates each response group already on screen. Recipients (visible and hidden) no longer
        /// in the response are removed, and new ones are added, comparing addresses with
        /// case-sensitive equality. A group that is not yet shown gives null existing recipients
        /// and an empty added list, so AddNewGroups fills it later.
        /// </summary>
        private void SyncMatchingGroups(ICollection<OpinionRiskGroup> groups)
        {
            List<OpinionRiskGroup> adviceGroups = groups?.ToList();
            if (adviceGroups != null)
            {
                foreach (OpinionRiskGroup syncGroup in adviceGroups)
                {
                    IEnumerable<RiskGroupRecipientViewModel> existingRecipients =
                        Groups.FirstOrDefault(g => g.Title == syncGroup.Title)?.Recipients
                            .Union(Groups.FirstOrDefault(g => g.Title == syncGroup.Title)?.HiddenRecipients);
                    ICollection<OpinionRecipient> newRecipients =
                        groups.First(g => g.Title == syncGroup.Title).People;

                    List<RiskGroupRecipientViewModel> missingRecipients = existingRecipients
                        ?.Where(g => newRecipients.All(x => x.Email != g.EmailAddress)).ToList();
                    List<OpinionRecipient> addedRecipients = newRecipients?
                        .Where(g => existingRecipients != null
                            && existingRecipients.All(x => x.EmailAddress != g.Email)).ToList();

                    RemoveOrphanedRecipients(missingRecipients, syncGroup);
                    AddNewRecipients(addedRecipients, syncGroup);
                }
            }
        }

        /// <summary>
        /// Mirrors RegisterEvents for the current Id token; the Id setter calls it before changing
        /// Id.
        /// </summary>
        private void UnregisterEvents()
        {
            _messenger.Unregister<ComposeChangeMessage>(this, Id,
                msg =>
                {
                    MailItemChanged(msg.Content);
                });
        }

        /// <summary>
        /// Brings Groups in line with the response by title. For example, existing {A, B} and
        /// response {B, C} removes A, syncs B's recipients and adds C. A null groups removes every
        /// existing group. Removal comes first and addition last, so the sync only touches groups
        /// that were already shown.
        /// </summary>
        private void UpdateGroups(ICollection<OpinionRiskGroup> groups)
        {
            List<string> existingGroups = Groups.Select(g => g.Title).ToList();
            List<string> newGroups = groups?.Select(g => g.Title).ToList();

            //Should be removed
            List<string> missingGroups = newGroups == null
                ? existingGroups.ToList()
                : existingGroups.Where(g => newGroups.All(x => x != g)).ToList();

            //Should be added
            List<string> addedGroups =
                newGroups?.Where(g => existingGroups.All(x => x != g)).ToList();

            RemoveOrphanedGroups(missingGroups);

            SyncMatchingGroups(groups);

            AddNewGroups(groups, addedGroups);
        }
    }
}
