/*
 * Holds a DraftSwitchMessge behind IDraftSwitchMessageAbstraction, and is built only through the
 * static factory.
 */
using Obrabex.Sdx.Office.Outlook.SecureMail.Headers;
using Obrabex.Sdx.Office.Outlook.SecureMail;

namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    class DraftSwitchMessageAbstraction : IDraftSwitchMessageAbstraction
    {
        private DraftSwitchMessageAbstraction(DraftSwitchMessge draftSwitchMessage)
        {
            UnderlyingDraftSwitchMessage = draftSwitchMessage;
        }

        public static DraftSwitchMessageAbstraction CreateWithDraftSwitchMessage(
            DraftSwitchMessge draftSwitchMessage)
        {
            return new DraftSwitchMessageAbstraction(draftSwitchMessage);
        }

        /// <summary>
        /// Unlike the decrypted counterpart, this property has a public setter, so the wrapped
        /// message can be replaced after construction.
        /// </summary>
        public DraftSwitchMessge UnderlyingDraftSwitchMessage { get; set; }
    }
}
