/*
 * Turns ingested mail into PutMessageInformation records and sends them to the RBP ingestion
 * service as one batch request. The request's callbacks share one result object: a 422 status
 * triggers a resend of each message on its own, other RBP errors or exceptions mark failure, and
 * retries are only traced. Policy decides whether the subject, its hash, both or neither are sent,
 * and each record also carries a hash built from sender, account and date.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Ingestion.Contract;
using Obrabex.Libraries.Ingestion.Models;
using Obrabex.Libraries.ServiceConnections.Connectors;
using Obrabex.Libraries.ServiceConnections.Interactions;
using Obrabex.Libraries.ServiceConnections.Models;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.Mail.Headers;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Recipient = Obrabex.Sdx.Rbp.Client.Models.Recipient;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Ingestion.V2
{
    internal class RbpServerProviderV2 : IRbpServer
    {
        private readonly IIngestionServiceConnector _serviceConnector;
        private readonly IRequireUserAccountInfo _userInfo;
        /// <summary>
        /// Policy source for subject handling: whether to send the subject and its hash, and the
        /// normalization pattern applied before hashing.
        /// </summary>
        private readonly IPolicyProvider _policyProvide;

        private readonly ITraceSource<AddinEventIds> _tracer;

        public RbpServerProviderV2(IIngestionServiceConnector serviceConnector, IRequireUserAccountInfo userInfo, IPolicyProvider policyProvide)
        {
            _serviceConnector = serviceConnector;
            _userInfo = userInfo;
            _policyProvide = policyProvide;
            // The tracer is created here under a fixed source name rather than injected.
            _tracer = TraceSourceEx.Create<AddinEventIds>("Sdx.Client.Outlook");
        }

        public async Task<bool> SendRbpMessage(IEnumerable<IngestedMail> ingestedMailItems, CancellationToken cancellationToken)
        {
            // All mail is converted before anything is sent. A conversion exception, such as
            // malformed SerializedMatches JSON or a null From or Sender, therefore propagates out
            // of this method with nothing sent. Empty input means no request and a true result.
            var list = ingestedMailItems.ToList().Select(ToRbpRequest).ToList();
            if (list.Count == 0)
            {
                return true;
            }

            IngestionRequestResult request = CreateIngestionRequest(list);
            await _serviceConnector.MakeRbpIngestionRequestAsync(request.Request, cancellationToken);
            // Succeeded holds whatever the callbacks have set by the time the await completes, and
            // it stays true if none of them ran.
            return request.Succeeded;
        }

        private IngestionRequestResult CreateIngestionRequest(List<PutMessageInformation> list)
        {
            // The callbacks below capture this object. It starts as success, so only a callback
            // can turn the result false.
            IngestionRequestResult ingestionRequestResult = new IngestionRequestResult();
            ingestionRequestResult.Succeeded = true;
            RbpInteractionIngestionRequest request = new RbpInteractionIngestionRequest(list)
            {
                OnRbpException = async delegate (IngestionRequestException<PutMessageInformation> ex)
                {
                    _tracer.Trace(AddinEventIds.IngestFailed, ex.RbpException.StatusCode);
                    // A 422 status makes the whole batch outcome depend on sending each message
                    // separately. For example, three messages rejected together with 422 become
                    // three single-message requests.
                    if (ex.RbpException.StatusCode == (System.Net.HttpStatusCode)422)
                    {
                        ingestionRequestResult.Succeeded = await SendIndividually(list);
                    }
                    else
                    {
                        ingestionRequestResult.Succeeded = false;
                    }
                }
            };
            // Any other exception fails the batch. Cancellation gets its own trace event instead
            // of the error message.
            request.OnException = delegate (Exception ex)
            {
                ingestionRequestResult.Succeeded = false;
                if (!(ex is OperationCanceledException))
                {
                    _tracer.Trace(AddinEventIds.UnexpectedIngestionError, ex.Message);
                }
                else
                {
                    _tracer.Trace(AddinEventIds.IngestionRequestCancelled, Array.Empty<object>());
                }
            };
            // Retries only trace the pause and leave the result unchanged.
            request.OnRetry = delegate (Exception exception)
            {
                _tracer.Trace(AddinEventIds.IngestPaused, exception.Message);
            };
            ingestionRequestResult.Request = request;
            return ingestionRequestResult;
        }

        /// <summary>
        /// Builds one request per message and sends them all in a single connector call. Every
        /// callback shares the succeeded flag, so one failed message makes the whole result false.
        /// A 422 on a single message is traced but still counts as success.
        /// </summary>
        private async Task<bool> SendIndividually(List<PutMessageInformation> list)
        {
            List<InteractionRequest<IEnumerable<PutMessageInformation>, PutMessageResponse>> requests = new List<InteractionRequest<IEnumerable<PutMessageInformation>, PutMessageResponse>>();
            bool succeeded = true;
            foreach (PutMessageInformation rbpRequest in list)
            {
                List<InteractionRequest<IEnumerable<PutMessageInformation>, PutMessageResponse>> list2 = requests;
                // rbpRequest is a fresh variable on each iteration, so each callback traces the
                // message id of its own request.
                RbpInteractionIngestionRequest rbpInteractionIngestionRequest = new RbpInteractionIngestionRequest(new List<PutMessageInformation> { rbpRequest });
                rbpInteractionIngestionRequest.OnException = delegate (Exception exception)
                {
                    succeeded = false;
                    _tracer.Trace(AddinEventIds.FailedOnSendIndividual, rbpRequest.MessageId, exception.Message);
                };
                rbpInteractionIngestionRequest.OnRbpException = delegate (IngestionRequestException<PutMessageInformation> exception)
                {
                    _tracer.Trace(AddinEventIds.IngestFailed, exception.RbpException.StatusCode);
                    if (exception.RbpException.StatusCode != (System.Net.HttpStatusCode)422)
                    {
                        succeeded = false;
                    }
                };
                rbpInteractionIngestionRequest.OnRetry = delegate (Exception exception)
                {
                    _tracer.Trace(AddinEventIds.IngestPaused, exception.Message);
                };
                list2.Add(rbpInteractionIngestionRequest);
            }
            await _serviceConnector.MakeRbpIngestionRequestsAsync(requests);
            return succeeded;
        }

        /// <summary>
        /// Copies the mail into the RBP model. mail.From, mail.Sender and mail.Classification are
        /// dereferenced without checks, so each must be non-null.
        /// </summary>
        private PutMessageInformation ToRbpRequest(IngestedMail mail)
        {
            PutMessageInformation putMessageInformation = new PutMessageInformation();
            IEnumerable<string> tags = mail.Tags;
            putMessageInformation.Tags = ((tags != null) ? tags.ToList() : null);
            putMessageInformation.ConversationIndex = mail.ConversationIndex;
            putMessageInformation.From = mail.From.Address;
            putMessageInformation.FromDisplayName = mail.FromDisplayName;
            putMessageInformation.Sender = mail.Sender.Address;
            putMessageInformation.SenderDisplayName = mail.SenderDisplayName;
            putMessageInformation.OpinionContextId = mail.OpinionContextId;
            putMessageInformation.OpinionIds = mail.OpinionIds;
            // Captures are parsed from the JSON in SerializedMatches, and a null value stays null.
            putMessageInformation.Captures = ((mail.SerializedMatches != null) ? JsonConvert.DeserializeObject<List<Capture>>(mail.SerializedMatches) : null);
            putMessageInformation.Classification = new Classification
            {
                DefaultLabelId = mail.Classification.DefaultLabelId,
                SelectedLabelId = mail.Classification.SelectedLabelId,
                Sensitivity = mail.Classification.Sensitivity
            };
            putMessageInformation.Date = mail.SentUtc;
            putMessageInformation.Recipients = ConvertRecipients(mail.Recipients).ToList();
            putMessageInformation.InReplyTo = mail.InReplyTo;
            putMessageInformation.MessageId = mail.MessageId;
            putMessageInformation.Subject = (_policyProvide.ShouldPutSubject() ? mail.Subject : null);
            // The hash is taken over the subject after normalization with the policy's pattern,
            // and GenerateHash normalizes the subject the same way.
            putMessageInformation.SubjectHash = (_policyProvide.ShouldPutSubjectHash() ? RbpHelper.CalculateSubjectHash(RbpHelper.NormalizeSubject(mail.Subject, _policyProvide.GetSubjectNormalizationPattern())) : null);
            putMessageInformation.References = mail.References;
            putMessageInformation.ParentConversationIndex = ParentConversationIndex(mail);
            putMessageInformation.Keywords = mail.Keywords;
            putMessageInformation.UniqueMessageHash = GenerateHash(mail);
            putMessageInformation.Encrypted = mail.IsEncrypted;
            putMessageInformation.IsSent = mail.IsSent;
            putMessageInformation.Source = mail.Source;
            putMessageInformation.MessageClass = mail.MessageClass;
            putMessageInformation.Body = mail.Body;
            putMessageInformation.Software = new RbpSoftware
            {
                Type = "Outlook",
                Version = AuthServerProfile.ClientVersion.ToDateString()
            };
            return putMessageInformation;
        }

        /// <summary>
        /// Returns the parent's conversation index as a string. It returns null when the index does
        /// not parse or has no response times entries, since then there is no parent to derive.
        /// </summary>
        private string ParentConversationIndex(IngestedMail mail)
        {
            if (ConversationIndex.TryParse(mail.ConversationIndex, out var conversationIndex) && conversationIndex.ResponseTimes.Length != 0)
            {
                return conversationIndex.GetParent().ToString();
            }

            return null;
        }

        /// <summary>
        /// Builds a temporary record holding only three values: From set to the mail's sender
        /// address, Sender set to the user principal name from the account info, and the sent date.
        /// It then hashes that record with the normalized subject.
        /// </summary>
        private string GenerateHash(IngestedMail mail)
        {
            return RbpHelper.CalculateMessageHash(new PutMessageInformation
            {
                From = mail.Sender.Address,
                Sender = _userInfo.UserAccountInfo.UserPrincipalName,
                Date = mail.SentUtc
            }, RbpHelper.NormalizeSubject(mail.Subject, _policyProvide.GetSubjectNormalizationPattern()));
        }

        /// <summary>
        /// Flattens To, Cc and Bcc into one list in that order and tags each entry with its type.
        /// For example, two To and one Cc recipient give three entries, the first two typed To.
        /// Each of the three collections must be non-null.
        /// </summary>
        private IEnumerable<Recipient> ConvertRecipients(RecipientTo recipients)
        {
            List<Recipient> list = recipients.To.Select((IngestedRecipient e) => ConvertRecipient(e, Obrabex.Sdx.Rbp.Client.Models.RecipientType.To)).ToList();
            list.AddRange(recipients.Cc.Select((IngestedRecipient e) => ConvertRecipient(e, Obrabex.Sdx.Rbp.Client.Models.RecipientType.Cc)));
            list.AddRange(recipients.Bcc.Select((IngestedRecipient e) => ConvertRecipient(e, Obrabex.Sdx.Rbp.Client.Models.RecipientType.Bcc)));
            return list;
        }

        private Recipient ConvertRecipient(IngestedRecipient recipient, Obrabex.Sdx.Rbp.Client.Models.RecipientType recipientType)
        {
            return new Recipient
            {
                Display = recipient.Name,
                Email = recipient.Address,
                Ex = recipient.Ex,
                Type = recipientType
            };
        }
    }
}
