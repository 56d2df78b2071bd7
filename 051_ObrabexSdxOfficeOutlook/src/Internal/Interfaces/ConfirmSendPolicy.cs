/*
 * Immutable settings for confirming an outgoing send: a required on/off switch, plus an optional
 * message and domain list that stay null when omitted.
 */
namespace Obrabex.Sdx.Office.Outlook.Internal.Interfaces
{
    public sealed class ConfirmSendPolicy
    {
        public ConfirmSendPolicy(bool confirmSend, string confirmSendMessage = null, string sendDomainWhiteList = null)
        {
            ConfirmSend = confirmSend;
            ConfirmSendMessage = confirmSendMessage;
            SendDomainWhiteList = sendDomainWhiteList;
        }

        public bool ConfirmSend { get; }
        public string ConfirmSendMessage { get; }
        public string SendDomainWhiteList { get; }
    }
}
