using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Contract
{
    /// <summary>
    /// This interface is for acting on a given email item and extracting the relevant fields required to do risk based protection
    /// </summary>
    internal interface IRiskBasedProtectionModel
    {
        /// <summary>
        /// Requests a risk based protection opinion for a message from its recipients, sender and
        /// classification. The optional modifier can change the request before it is sent.
        /// </summary>
        Task<GetOpinionResponse> GetRbpOpinion(ICollection<DataContracts.Recipient> recipients, string sendingFrom, string sendingSender, string classificationId, string defaultClassificationId, string opinionContextId, string conversationIndex, string inReplyTo, long sensitivity, string subject, EmailRbpContextBuilder.EmailRbpContext context, IEnumerable<Sdx.Rbp.Client.Models.Recipient> originalRecipients, string messageClass, Action<GetOpinionRequest> getOpinionRequestModifier = null);
    }
}
