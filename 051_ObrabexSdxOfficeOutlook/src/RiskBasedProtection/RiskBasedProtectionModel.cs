using System.Collections.Generic;
using System.Threading.Tasks;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract;
using Obrabex.Sdx.Rbp.Client.Models;
using Recipient = Obrabex.Sdx.Rbp.Client.Models.Recipient;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection
{
    /// <summary>
    ///     An implementation of <see cref="IRiskBasedProtectionModel" /> that connects to the opinion service.
    /// </summary>
    internal sealed class RiskBasedProtectionModel : IRiskBasedProtectionModel
    {
        private readonly IRbpService _rbpService;

        public RiskBasedProtectionModel(IRbpService rbpService)
        {
            _rbpService = rbpService;
        }

        /// <summary>
        ///     Gets an RBP opinion for the recipients.
        /// </summary>
        /// <param name="recipients">A collection of recipients.</param>
        /// <param name="sendingFrom">The email address for the FROM field.</param>
        /// <param name="sendingSender">The email address for the SENDER field.</param>
        /// <param name="classificationId">The classification ID.</param>
        /// <param name="defaultClassificationId">The default classification ID.</param>
        /// <param name="opinionContextId">The opinion context ID.</param>
        /// <param name="conversationIndex">The email conversation index.</param>
        /// <param name="inReplyTo">The email in reply to token.</param>
        /// <param name="sensitivity">The sensitivity.</param>
        /// <param name="subject">The subject.</param>
        /// <param name="context">The context.</param>
        /// <param name="originalRecipients">The collection of recipients that were on the sent message prior to making any edits.</param>
        /// <param name="messageClass">The message class.</param>
        /// <param name="getOpinionRequestModifier">A function used to modify the get-opinion request before it is sent.</param>
        /// <returns>The opinion.</returns>
        public async Task<GetOpinionResponse> GetRbpOpinion(
            ICollection<DataContracts.Recipient> recipients,
            string sendingFrom,
            string sendingSender,
            string classificationId,
            string defaultClassificationId,
            string opinionContextId,
            string conversationIndex,
            string inReplyTo,
            long sensitivity,
            string subject,
            EmailRbpContextBuilder.EmailRbpContext context,
            IEnumerable<Recipient> originalRecipients,
            string messageClass,
            System.Action<GetOpinionRequest> getOpinionRequestModifier = null)
        {
            // Every field of the request is set by the builder before the optional modifier runs,
            // so the modifier sees a complete request and can override any of it.
            var request = OpinionRequestBuilder.Create()
                .WithOpinionContextId(opinionContextId)
                .WithRecipients(recipients)
                .WithClassification(defaultClassificationId, classificationId, (int)sensitivity)
                .WithConversationIndex(conversationIndex)
                .WithInReplyTo(inReplyTo)
                .WithSender(sendingSender)
                .WithSubject(subject)
                .WithFrom(sendingFrom)
                .WithContext(context)
                .WithOriginalRecipients(originalRecipients)
                .WithMessageClass(messageClass)
                .Build();

            // The modifier may change the request in place; it runs only when supplied and just
            // before sending.
            getOpinionRequestModifier?.Invoke(request);

            // Any service failure is carried inside the result, not thrown here.
            var result = await _rbpService.GetOpinionResponse(request);
            // Only the response is returned, so an exception held in the result is dropped and the
            // caller sees whatever the response is on failure, typically null.
            return result.Response;
        }
    }
}
