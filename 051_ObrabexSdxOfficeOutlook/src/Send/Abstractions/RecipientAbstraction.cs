/*
 * Wraps an Outlook Recipient so callers can resolve it and read or change its Type. Both members
 * act directly on the underlying Recipient.
 */
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    class RecipientAbstraction : IRecipientAbstraction
    {
        private readonly Recipient _recipient;

        private RecipientAbstraction(Recipient recipient)
        {
            _recipient = recipient;
        }

        public static RecipientAbstraction CreateFromRecipient(Recipient recipient)
        {
            return new RecipientAbstraction(recipient);
        }

        public bool Resolve()
        {
            return _recipient.Resolve();
        }

        /// <summary>
        /// Setting Type writes straight through to the Outlook Recipient, so the change applies to
        /// that recipient itself.
        /// </summary>
        public int Type
        {
            get => _recipient.Type;
            set => _recipient.Type = value;
        }
    }
}
