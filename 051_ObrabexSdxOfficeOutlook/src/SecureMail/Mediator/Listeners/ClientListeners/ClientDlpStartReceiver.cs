/*
 * Starts DLP processing for an outgoing mail: Handle registers a fresh handler-container entry for
 * the correlation id and then runs ResolveDem synchronously. When a risk-based protection server
 * is configured, ResolveDem first builds an opinion request from the mail and sends it through the
 * prevent service. That request carries callbacks that write keywords, captures and opinion ids
 * into MAPI properties and record journey analytics. Any expanded recipients are merged into the
 * DEM selection parameters. It then resolves the DEM with an interactive or background handler and
 * records the timing and chosen classification on the email journey.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.DemProcessor.Handlers;
using Obrabex.Libraries.DemProcessor.Models;
using Obrabex.Libraries.DemProcessor.Extensions;
using Obrabex.Libraries.DemProcessor.Services;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.Rbp;
using Obrabex.Sdx.Office.Outlook.Analytic.Journey;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.Mapi;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Stores;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Stores.Data;
using Obrabex.Sdx.Office.Outlook.SecureMail.Handlers;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interactions;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;
using Obrabex.Sdx.Rbp.Client.Models;
using Microsoft.Office.Interop.Outlook;
using MediatR;
using Newtonsoft.Json;

using GetOpinionRequest = Obrabex.Sdx.Rbp.Client.Models.GetOpinionRequest;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.ClientListeners
{
    internal sealed class ClientDlpStartReceiver : IRequestHandler<DlpStartMessage, bool>
    {
        private readonly IEsiSession _session;
        private readonly IRequireClassificationPolicy _requireClassificationPolicy;
        private readonly IRequireThreatProtectionPolicy _requireThreatProtectionPolicy;
        private readonly IDialogMessageEmitter _dialogMessageEmitter;
        private readonly IDataProviderMessageEmitter _dataProviderMessageEmitter;
        private readonly IActiveDemProvider _activeDemProvider;
        private readonly IHandlerContainer _handlerContainer;
        private readonly IPolicyProvider _policyProvider;
        private readonly IPreventService _preventService;
        private readonly IOpinionIdStore _opinionIdStore;
        private readonly ITraceSource<AddinEventIds> _trace;

        public ClientDlpStartReceiver(IEsiSession session,
            IRequireClassificationPolicy requireClassificationPolicy,
            IRequireThreatProtectionPolicy requireThreatProtectionPolicy,
            IDialogMessageEmitter dialogMessageEmitter,
            IDataProviderMessageEmitter dataProviderMessageEmitter, 
            IActiveDemProvider activeDemProvider,
            IHandlerContainer handlerContainer,
            IPolicyProvider policyProvider,
            IPreventService preventService,
            IOpinionIdStore opinionIdStore,
            ITraceSource<AddinEventIds> traceSource)
        {
            _session = session;
            _requireClassificationPolicy = requireClassificationPolicy;
            _requireThreatProtectionPolicy = requireThreatProtectionPolicy;
            _dialogMessageEmitter = dialogMessageEmitter;
            _dataProviderMessageEmitter = dataProviderMessageEmitter;
            _activeDemProvider = activeDemProvider;
            _handlerContainer = handlerContainer;
            _policyProvider = policyProvider;
            _preventService = preventService;
            _opinionIdStore = opinionIdStore;
            _trace = traceSource;
        }

        /// <summary>
        /// Always returns a completed true task after the whole resolution has run. The IsSent line
        /// yields false when the correlation id is already in the container, for example a second
        /// sent event for the same mail; for a new id it keeps the incoming value.
        /// </summary>
        public Task<bool> Handle(DlpStartMessage request, CancellationToken cancellationToken)
        {
            // Don't allow sent events that we have already handled to overwrite our initialization
            request.EmailRbpContext.IsSent = !_handlerContainer.Container.ContainsKey(request.CorrelationId) && request.EmailRbpContext.IsSent;

            // Each start replaces any existing entry for this id with a new one holding only the
            // input, so state attached earlier, such as AdditionalInformation, is dropped. The
            // IsSent check above must run before this line, because afterwards the key always
            // exists.
            _handlerContainer.Container[request.CorrelationId] = new HandlerInformation<DlpStartMessage, DemInfo, ActiveDEMInfo>();
            _handlerContainer.Container[request.CorrelationId].Input = request;

            ResolveDem(request);
                
            return Task.FromResult(true);
        }

        /// <summary>
        /// The stopwatch spans both the optional opinion expansion and DEM resolution, so the time
        /// passed to DemEngineCompleted and to the finish trace includes the opinion round trip.
        /// </summary>
        private void ResolveDem(DlpStartMessage dlpStartMessage)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            _trace.Trace(AddinEventIds.ResolveDemMethodStarted);

            // RBP expansion
            if (!string.IsNullOrEmpty(_policyProvider.GetRiskBasedProtectionServer()))
            {
                // Expansion only runs when GetRiskBasedProtectionServer returns a non-empty value;
                // otherwise the selection parameters reach the resolver unchanged.
                var request = GenerateOpinionRequest(dlpStartMessage.ComposeChangeMessage, dlpStartMessage.EmailRbpContext);
                // Captures from the session's DEM policy and the built request are stored in the
                // expansion context before the opinion call, whose success handler passes the
                // response to the same context's ProcessOpinion.
                var captures = CapturesAndKeywords.TryCompute(_session.Policies().GetDemPolicy(), dlpStartMessage.DemSelectionParameters, CancellationToken.None);
                dlpStartMessage.ExpansionContext.SetCaptures(captures);
                dlpStartMessage.ExpansionContext.UpdateRequest(request);

                PerformOpinionRequest(new Libraries.DemProcessor.Requests.InteractionOpinionRequest(request), dlpStartMessage);

                // The original recipients are read before Apply because the merged list below
                // overwrites DemSelectionParameters.Recipients.
                var originalCaptures = dlpStartMessage.DemSelectionParameters.Recipients;
                var results = dlpStartMessage.ExpansionContext.Apply(dlpStartMessage.DemSelectionParameters);
                // A null result leaves the recipients and ExpansionResults untouched.
                if (results != null)
                {
                    // Union yields the expanded addresses first, then originals not yet present,
                    // using case-sensitive string equality; for example expanded [b, c] and
                    // original [a, b] give [b, c, a].
                    var combinedRecipients = results.ExpandedRecipients.Select(x => x.Email).Union(originalCaptures).Distinct().ToArray();
                    dlpStartMessage.DemSelectionParameters.Recipients = combinedRecipients;
                    dlpStartMessage.ExpansionResults = Maybe<ExpansionResults>.Some(results);
                }
            }
            
            // Resolve the DEM for email contents
            var requireUserInteractionFactory = new RequireUserInteractionFactory(_requireClassificationPolicy, _dialogMessageEmitter, _dataProviderMessageEmitter);
            IResolveDemHandler resolveDemHandler = null;
            // Interactive sends use ResolveDemHandler with a PersistentTagsCallback over the
            // mail's property accessor and the user-interaction factory; background sends use
            // BackgroundResolveDemHandler with only the data provider emitter.
            if (dlpStartMessage.Interactive)
            {
                resolveDemHandler = new ResolveDemHandler(new PersistentTagsCallback(dlpStartMessage.ComposeChangeMessage.PropertyAccessor), requireUserInteractionFactory, dlpStartMessage.CorrelationId);
            }
            else
            {
                resolveDemHandler = new BackgroundResolveDemHandler(_dataProviderMessageEmitter, dlpStartMessage.CorrelationId);
            }

            var controller = new OutlookDemResolver(_activeDemProvider, resolveDemHandler);
            var demInfo = controller.Resolve(dlpStartMessage.DemSelectionParameters);
            
            stopWatch.Stop();
            // When the resolver returns null nothing is written to the journey, but the finish
            // trace below is still emitted; missing parts of ActiveDemInfo are passed on as null.
            if (demInfo != null)
            {
                dlpStartMessage.EmailJourney.SetClassification(demInfo.ActiveDemInfo?.SecurityLabelId);
                dlpStartMessage.EmailJourney.DemEngineCompleted(
                    stopWatch.ElapsedMilliseconds,
                    dlpStartMessage.DemSelectionParameters.SecurityLabelId,
                    demInfo.ActiveDemInfo?.SelectedItem?.Mechanism?.Id,
                    demInfo.ActiveDemInfo?.RequestTag?.TagName,
                    demInfo.ActiveDemInfo?.SecurityLabelId);
            }

            _trace.Trace(AddinEventIds.ResolveDemMethodFinished, stopWatch.Elapsed);
        }

        /// <summary>
        /// Attaches success, exception and score-rule callbacks before handing the request to the
        /// prevent service with the threat protection timeout. Each callback reads the same
        /// stopwatch, so the times it records are measured from the start of this method.
        /// </summary>
        private void PerformOpinionRequest(Libraries.DemProcessor.Requests.InteractionOpinionRequest opinionRequest, DlpStartMessage dlpStartMessage)
        {
            var stopWatch = new Stopwatch();
            stopWatch.Start();
            _trace.Trace(AddinEventIds.PerformOpinionRequestStarted);

            // The response goes to the expansion context first, then opinion data is written to
            // MAPI, then each tag is logged to the journey with null value or match lists shown as
            // "NULL" and others joined with ", ".
            opinionRequest.OnSuccess += response =>
            {
                dlpStartMessage.ExpansionContext.ProcessOpinion(response);
                UpdateMapi(opinionRequest.Request, response, dlpStartMessage.ComposeChangeMessage.PropertyAccessor);
                response.Tags.ToList().ForEach(tag =>
                {
                    dlpStartMessage.EmailJourney?.DlpCaptureTag(
                        tag.Name,
                        tag.Values == null ? "NULL" : string.Join(", ", tag.Values) ?? "",
                        tag.Matches == null ? "NULL" : string.Join(", ", tag.Matches) ?? "");
                });
                
                dlpStartMessage.EmailJourney?.AddRbpCallContext(RbpCallAnalytics.FromRbpResponse(response, stopWatch.ElapsedMilliseconds));
                dlpStartMessage.EmailJourney?.RbpCall(response.OpinionId);
            };

            // OperationCanceledException, including derived types such as TaskCanceledException,
            // is traced with the timeout event id and anything else with the failure id; both
            // cases then record failure analytics on the journey.
            opinionRequest.OnException += exception =>
            {                
                if (exception is OperationCanceledException)
                {
                    _trace.Trace(AddinEventIds.RbpCallOnSendTimeOut0);
                }
                else
                {
                    _trace.Trace(AddinEventIds.RbpCallOnSendFailed1, exception);
                }
                
                dlpStartMessage.EmailJourney?.AddRbpCallContext(RbpCallAnalytics.FromException(exception, stopWatch.ElapsedMilliseconds)); 
                dlpStartMessage.EmailJourney?.RbpCallFailed();
            };
            
            opinionRequest.OnScoreRulesComplete += (matches, parameters, arg3) =>
            {
                dlpStartMessage.EmailJourney.SetSwitchKeyWords(matches.Keywords);
                dlpStartMessage.EmailJourney.ScoreRulesCompleted(stopWatch.ElapsedMilliseconds);
            }; 
            _preventService.RequestOpinionTags(opinionRequest, dlpStartMessage.DemSelectionParameters, _requireThreatProtectionPolicy.ProvideThreatProtection().Timeout);
            
            stopWatch.Stop();
            // Elapsed.Seconds is only the seconds component of the TimeSpan, so 1.8 s is logged as
            // 1.
            _trace.Trace(AddinEventIds.PerformOpinionRequestFinished, stopWatch.Elapsed.Seconds);
        }

        /// <summary>
        /// Reads the JSON data already stored on the item and updates its keywords and captures. It
        /// then writes the keyword, capture and opinion id properties, and saves the JSON last so
        /// it reflects these changes. Guid.Parse throws when OpinionContextId is not a GUID string,
        /// which stops the method before the JSON is stored.
        /// </summary>
        private void UpdateMapi(GetOpinionRequest rbpRequest, GetOpinionResponse opinionResponse, PropertyAccessor propertyAccessor)
        {
            var putMessageInformation = JsonMapiMaker.RetrieveMapiJson(propertyAccessor);

            SetKeywords(rbpRequest.Keywords, propertyAccessor);
            putMessageInformation.Keywords = rbpRequest.Keywords?.ToList();
            // Captures are copied into client model objects and filtered through
            // RemoveSensitiveCaptures; a null Captures list gives null, which SetCapturedMatches
            // serializes as the JSON text null.
            var sensitiveCaptures = rbpRequest.Captures?
                .Select(e => new Sdx.Rbp.Client.Models.Capture { Category = e.Category, Location = e.Location, Matches = e.Matches.ToList() })
                .RemoveSensitiveCaptures()? 
                .ToList();
            SetCapturedMatches(sensitiveCaptures, propertyAccessor);
            putMessageInformation.Captures = sensitiveCaptures;

            // With retryCount 1, SetOpinionIdsToExisting is tried twice; if both attempts throw,
            // SetNewOpinionIds runs once.
            SetOpinionIds(SetOpinionIdsToExisting, SetNewOpinionIds, opinionResponse.OpinionId, rbpRequest.OpinionContextId, retryCount: 1, propertyAccessor);
            propertyAccessor.SetOpinionContextId(Guid.Parse(rbpRequest.OpinionContextId));

            JsonMapiMaker.StoreUpdateMapiData(propertyAccessor, putMessageInformation);
        }

        /// <summary>
        /// Writes nothing when keywords are null or empty, leaving any earlier value of that
        /// property in place; input that is already an array is used without copying.
        /// </summary>
        private void SetKeywords(IEnumerable<string> keywords, PropertyAccessor propertyAccessor)
        {
            if (keywords is null)
            {
                return;
            }

            var keywordsArray = keywords as string[] ?? keywords.ToArray();

            if (keywordsArray.Any())
            {
                StoreInMapi<string[]>.StoreItem(keywordsArray, propertyAccessor, "http://schemas.microsoft.com/mapi/proptag/0x7D26001E");
            }
        }

        /// <summary>
        /// Recursive retry: each failure while retryCount is above zero is traced and retried with
        /// one fewer. At zero the failure operation runs, and an exception from it is traced and
        /// not rethrown.
        /// </summary>
        private void SetOpinionIds(
            Action<string, string, PropertyAccessor> operation, 
            Action<string, string, PropertyAccessor> failureOperation, 
            string opinionId, 
            string opinionContextId, 
            int retryCount,
            PropertyAccessor propertyAccessor)
        {
            try
            {
                operation(opinionId, opinionContextId, propertyAccessor);
            }
            catch (Exception ex)
            {
                if (retryCount > 0)
                {
                    _trace.Trace(AddinEventIds.FailedToSetOpinionIdsToExistingProperty, new object[] { retryCount, opinionContextId, opinionId, ex.Message});
                    SetOpinionIds(operation, failureOperation, opinionId, opinionContextId, retryCount - 1, propertyAccessor);
                }
                else
                {
                    try
                    {
                        _trace.Trace(AddinEventIds.FailedToSetOpinionIdsToExistingProperty, new object[] { retryCount, opinionContextId, opinionId, ex.Message});
                        failureOperation(opinionId, opinionContextId, propertyAccessor);
                    }
                    catch (Exception e)
                    {
                        _trace.Trace(AddinEventIds.FailedToSetNewOpinionIds, new object[] { opinionContextId, opinionId, e.Message});
                    }
                }
            }
        }

        /// <summary>
        /// Appends the new id to the ids already on the item, passes the list to the opinion id
        /// store and writes the store's returned ids back. A missing property becomes an exception,
        /// so SetOpinionIds moves on to its retry or to SetNewOpinionIds.
        /// </summary>
        private void SetOpinionIdsToExisting(string opinionId, string opinionContextId, PropertyAccessor propertyAccessor)
        {
            var opinionIds = propertyAccessor.GetOpinionIds()?.ToList();
            if (opinionIds == null)
            {
                throw new Exception("'opinionIds' property is null");
            }

            opinionIds.Add(opinionId);
            var container = _opinionIdStore.Update(opinionContextId, opinionIds);
            propertyAccessor.SetOpinions(container.OpinionIds);
        }

        /// <summary>
        /// Fallback that starts the context's list from this single id instead of reading the
        /// item's existing ids.
        /// </summary>
        private void SetNewOpinionIds(string opinionId, string opinionContextId, PropertyAccessor propertyAccessor)
        {
            var container = _opinionIdStore.Update(opinionContextId, new List<string>{ opinionId });
            propertyAccessor.SetOpinions(container.OpinionIds);
        }

        /// <summary>
        /// Stores all captures as one JSON string property on the item.
        /// </summary>
        private void SetCapturedMatches(IEnumerable<Sdx.Rbp.Client.Models.Capture> capturedMatches, PropertyAccessor propertyAccessor)
        {
            string json = JsonConvert.SerializeObject(capturedMatches);
            propertyAccessor.SetProperty("http://schemas.microsoft.com/mapi/proptag/0x7D24001E", json);
        }

        /// <summary>
        /// Original recipients come from the JSON data stored on the item. The email identifier
        /// becomes the opinion context id that UpdateMapi later parses as a GUID.
        /// </summary>
        private GetOpinionRequest GenerateOpinionRequest(IMailItemChange message, EmailRbpContextBuilder.EmailRbpContext context)
        {
            var request = OpinionRequestBuilder.Create()
                .WithOpinionContextId(message.EmailIdentifier)
                .WithRecipients(message.Recipients)
                .WithClassification(
                    message.DefaultClassificationId,
                    message.ClassificationId,
                    (int)message.ClassificationSensitivity)
                .WithConversationIndex(message.ConversationIndex)
                .WithSender(message.SendingSenderAddress)
                .WithFrom(message.SendingFromAddress)
                .WithSubject(message.Subject)
                .WithInReplyTo(message.InReplyTo)
                .WithContext(context)
                .WithBody(message.Body)
                .WithOriginalRecipients(JsonMapiMaker.RetrieveMapiJson(message.PropertyAccessor).OriginalRecipients)
                .WithMessageClass(message.MessageClass)
                .Build();
            return request;
        }
    }
}
