using System.Collections.Generic;
using System.Linq;
using Obrabex.Sdx.Rbp.Client.Models;
using ContractRecipient = Obrabex.Sdx.Office.Outlook.DataContracts.Recipient;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Builders
{
    /// <summary>
    /// Builds the RBP client's recipients from the add-in's recipients, members included.
    /// </summary>
    internal sealed class RecipientBuilder
    {
        private readonly IEnumerable<ContractRecipient> _recipients;

        private RecipientBuilder(IEnumerable<ContractRecipient> recipients)
        {
            _recipients = recipients ?? Enumerable.Empty<ContractRecipient>();
        }

        public static RecipientBuilder CreateFrom(IEnumerable<ContractRecipient> recipients) => new RecipientBuilder(recipients);

        public Recipient[] Build() => _recipients.Select(Convert).ToArray();

        private static Recipient Convert(ContractRecipient recipient) => new Recipient
        {
            Display = recipient.DisplayName,
            Email = recipient.Smtp,
            // The Exchange address is kept only where it is not the SMTP address itself.
            Ex = recipient.Address != recipient.Smtp ? recipient.Address : null,
            Type = (RecipientType)(int)recipient.RecipientType,
            Members = recipient.Members == null ? Recipient.MembersUnknown : recipient.Members.Select(Convert).ToArray()
        };
    }
}
