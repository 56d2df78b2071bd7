/*
 * Keeps items that are already sent, or that carry an encrypted message without a decrypted copy,
 * out of the pipeline send.
 */
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context.Validators
{
    internal sealed class ValidateStopDoubleEncryption : SendValidator
    {
        protected override Result<ValidationResult> ValidateForSend(ISdxItemWrapperAbstraction wrapperAbstraction)
        {
            // && binds tighter than ||. An item that is sent, or that has an encrypted message
            // with no decrypted copy, gives AnonymousSend; an encrypted message that has a
            // decrypted copy gives PipelineSend.
            if (wrapperAbstraction.IsSent || wrapperAbstraction.EncryptedSwitchMessage != null && wrapperAbstraction.DecryptedSwitchMessage == null)
            {
                return ValidationResult.AnonymousSend;
            }

            return ValidationResult.PipelineSend;
        }
    }
}
