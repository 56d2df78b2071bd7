/*
 * Assembles a GetOpinionRequest for a message being composed through chained With calls. Each call
 * fills one part of the request and returns the same builder. Recipients are converted through
 * RecipientBuilder, the email-state flags become an ordered list of context names, and captured
 * matches pass through CaptureBuilder, which is handed the caller's dictionary. Calls can come in
 * any order, and calling the same method again overwrites the earlier value.
 */
using System.Collections.Generic;
using System.Linq;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Rbp.Client.Models;
using ContractRecipient = Obrabex.Sdx.Office.Outlook.DataContracts.Recipient;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders
{
    /// <summary>
    /// Builds the get-opinion request for a message being composed.
    /// </summary>
    internal sealed class OpinionRequestBuilder
    {
        /// <summary>
        /// Filled in place; any part that no With call sets is left as the request's constructor
        /// leaves it.
        /// </summary>
        private readonly GetOpinionRequest _request = new GetOpinionRequest();

        private OpinionRequestBuilder()
        {
        }

        public static OpinionRequestBuilder Create() => new OpinionRequestBuilder();

        public OpinionRequestBuilder WithOpinionContextId(string opinionContextId)
        {
            _request.OpinionContextId = opinionContextId;
            return this;
        }

        /// <summary>The email identifier is the opinion context id.</summary>
        public OpinionRequestBuilder WithIdentifier(string emailIdentifier) => WithOpinionContextId(emailIdentifier);

        public OpinionRequestBuilder WithRecipients(IEnumerable<ContractRecipient> recipients)
        {
            // A null sequence becomes an empty array in RecipientBuilder, and members of each
            // recipient are converted recursively, marked as unknown when a recipient has none
            // listed.
            _request.Recipients = RecipientBuilder.CreateFrom(recipients).Build();
            return this;
        }

        public OpinionRequestBuilder WithOriginalRecipients(IEnumerable<Recipient> originalRecipients)
        {
            // These are already RBP client recipients, so they are copied into a list as they
            // stand; a null sequence stays null rather than becoming empty.
            _request.OriginalRecipients = originalRecipients?.ToList();
            return this;
        }

        public OpinionRequestBuilder WithClassification(string defaultClassificationId, string classificationId, int sensitivity)
        {
            // A new Classification is made on each call, so the three values always come from the
            // same call.
            _request.Classification = new Classification
            {
                DefaultLabelId = defaultClassificationId,
                SelectedLabelId = classificationId,
                Sensitivity = sensitivity
            };
            return this;
        }

        public OpinionRequestBuilder WithConversationIndex(string conversationIndex)
        {
            _request.ConversationIndex = conversationIndex;
            return this;
        }

        public OpinionRequestBuilder WithInReplyTo(string inReplyTo)
        {
            _request.InReplyTo = inReplyTo;
            return this;
        }

        public OpinionRequestBuilder WithSender(string sender)
        {
            _request.Sender = sender;
            return this;
        }

        public OpinionRequestBuilder WithFrom(string from)
        {
            _request.From = from;
            return this;
        }

        public OpinionRequestBuilder WithSubject(string subject)
        {
            _request.Subject = subject;
            return this;
        }

        public OpinionRequestBuilder WithBody(string body)
        {
            _request.Body = body;
            return this;
        }

        public OpinionRequestBuilder WithMessageClass(string messageClass)
        {
            _request.MessageClass = messageClass;
            return this;
        }

        /// <summary>
        /// Each flag set on the context adds its context name, in the order of the request's
        /// context constants; the server reads the first one.
        /// </summary>
        public OpinionRequestBuilder WithContext(EmailRbpContextBuilder.EmailRbpContext context)
        {
            // Example: a sent reply adds ContextOnSend then ContextReply. With no flags set, the
            // list is empty, not null.
            var names = new List<string>();
            if (context.IsSent) names.Add(GetOpinionRequest.ContextOnSend);
            if (context.IsDetailsRequired) names.Add(GetOpinionRequest.ContextPanelOpen);
            if (context.IsContentRequired) names.Add(GetOpinionRequest.ContextContentScanned);
            if (context.IsReply) names.Add(GetOpinionRequest.ContextReply);
            if (context.IsForward) names.Add(GetOpinionRequest.ContextForward);
            // Replaces any context set by an earlier call rather than adding to it.
            _request.Context = names;
            return this;
        }

        /// <summary>
        /// The matches go into the request as hashes; the dictionary is filled with hash to
        /// matched text.
        /// </summary>
        public OpinionRequestBuilder WithCapturedMatches(IEnumerable<CapturedMatch> matches, Dictionary<string, string> hashSet)
        {
            // ToList forces the built captures into a list here, so nothing about them is left
            // deferred until the request is read.
            _request.Captures = CaptureBuilder.CreateWithHashSet(hashSet).WithCaptures(matches).Build().ToList();
            return this;
        }

        /// <summary>
        /// Returns the same instance on each call, so With calls made after Build still change it.
        /// </summary>
        public GetOpinionRequest Build() => _request;
    }
}
