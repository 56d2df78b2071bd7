/*
 * Turns ingested mails into PutMessageInformation records for the RBP message batch. Build maps
 * each mail through the instance Convert. Convert copies ids, the sent date and the sender, and
 * flattens the To, Cc and Bcc groups into one recipient list. It asks the policy provider,
 * separately for each mail, whether the subject and the subject hash may be sent. Capture JSON
 * stored on the mail is parsed back into Capture objects.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Obrabex.Libraries.IngestionLibrary.Models;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders
{
    /// <summary>
    /// Builds the RBP message batch from V1 ingested mail; subject and subject hash are sent only
    /// where the policy allows them.
    /// </summary>
    internal sealed class PutMessageBatchBuilder
    {
        private readonly IEnumerable<IngestedMail> _mails;
        private readonly IPolicyProvider _policyProvider;

        private PutMessageBatchBuilder(IEnumerable<IngestedMail> mails, IPolicyProvider policyProvider)
        {
            // A null mail sequence gives an empty batch.
            _mails = mails ?? Enumerable.Empty<IngestedMail>();
            _policyProvider = policyProvider;
        }

        public static PutMessageBatchBuilder CreateFrom(IEnumerable<IngestedMail> mails, IPolicyProvider policyProvider) => new PutMessageBatchBuilder(mails, policyProvider);

        public PutMessageInformation[] Build() => _mails.Select(Convert).ToArray();

        /// <summary>
        /// Recipients are listed To first, then Cc, then Bcc. The subject hash is computed after
        /// the policy's normalization pattern is applied to the subject. Captures stay null when
        /// the mail has no serialized matches.
        /// </summary>
        private PutMessageInformation Convert(IngestedMail mail) => new PutMessageInformation
        {
            ConversationIndex = mail.ConversationIndex,
            MessageId = mail.MessageId,
            Date = mail.SentUtc,
            From = mail.Sender.Address,
            FromDisplayName = mail.Sender.Name,
            Recipients = Convert(mail.Recipients.To, RecipientType.To).Concat(Convert(mail.Recipients.Cc, RecipientType.Cc)).Concat(Convert(mail.Recipients.Bcc, RecipientType.Bcc)).ToList(),
            Subject = _policyProvider.ShouldPutSubject() ? mail.Subject : null,
            SubjectHash = _policyProvider.ShouldPutSubjectHash() ? RbpHelper.CalculateSubjectHash(RbpHelper.NormalizeSubject(mail.Subject, _policyProvider.GetSubjectNormalizationPattern())) : null,
            Encrypted = mail.IsSwitch,
            OpinionIds = mail.OpinionIds,
            OpinionContextId = mail.OpinionContextId,
            Captures = mail.SerializedMatches != null ? JsonConvert.DeserializeObject<List<Capture>>(mail.SerializedMatches) : null,
            InReplyTo = mail.InReplyTo,
            References = mail.References,
            Software = new RbpSoftware { Type = "Outlook", Version = AuthServerProfile.ClientVersion.ToDateString() }
        };

        /// <summary>
        /// A null group adds no recipients; each recipient takes the type of the group it came
        /// from.
        /// </summary>
        private static IEnumerable<Recipient> Convert(IEnumerable<IngestedRecipient> recipients, RecipientType type) =>
            (recipients ?? Enumerable.Empty<IngestedRecipient>()).Select(r => new Recipient { Display = r.Name, Email = r.Address, Type = type });
    }
}
