/*
 * Holds a DecryptedSwitchMessage behind IDecryptedSwitchMessageAbstraction. Instances come only
 * from the static factory, because the constructor is private. The message is exposed unchanged
 * through a get-only property that is set once at construction.
 */
using Obrabex.Sdx.Office.Outlook.SecureMail.Headers;
using Obrabex.Sdx.Office.Outlook.SecureMail;

namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    class DecryptedSwitchMessageAbstraction : IDecryptedSwitchMessageAbstraction
    {
        private DecryptedSwitchMessageAbstraction(DecryptedSwitchMessage decryptedSwitchMessage)
        {
            UnderlyingDecryptedSwitchMessage = decryptedSwitchMessage;
        }
        public static DecryptedSwitchMessageAbstraction CreateWithDecryptedSwitchMessage(
            DecryptedSwitchMessage decryptedSwitchMessage)
        {
            return new DecryptedSwitchMessageAbstraction(decryptedSwitchMessage);
        }

        public DecryptedSwitchMessage UnderlyingDecryptedSwitchMessage { get; }
    }
}
