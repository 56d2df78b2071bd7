/*
 * Groups a mail's To, Cc and Bcc recipients, fixed at construction. The sequences are stored as
 * passed, so a null or lazy sequence reaches readers unchanged.
 */
using System.Collections.Generic;

namespace Obrabex.Libraries.IngestionLibrary.Models
{
    public sealed class RecipientTo
    {
        public IEnumerable<IngestedRecipient> To { get; }

        public IEnumerable<IngestedRecipient> Cc { get; }

        public IEnumerable<IngestedRecipient> Bcc { get; }

        public RecipientTo(IEnumerable<IngestedRecipient> to, IEnumerable<IngestedRecipient> cc, IEnumerable<IngestedRecipient> bcc)
        {
            To = to;
            Cc = cc;
            Bcc = bcc;
        }
    }
}
