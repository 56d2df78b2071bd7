/*
 * When nobody is signed in and the policy is SendPlainIfNotSignedIn, marks the item as disabled
 * and returns AnonymousSend. In every other combination it returns PipelineSend without touching
 * the item.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context.Validators
{
    internal sealed class ValidateLoggedOffCanSendAnonymously : SendValidator
    {
        private readonly IRequireSessionStatus _sessionStatus;
        private readonly IEmailSendSettings _emailSendSettings;

        public ValidateLoggedOffCanSendAnonymously(IRequireSessionStatus sessionStatus, IEmailSendSettings emailSendSettings)
        {
            _sessionStatus = sessionStatus;
            _emailSendSettings = emailSendSettings;
        }

        protected override Result<ValidationResult> ValidateForSend(ISdxItemWrapperAbstraction wrapperAbstraction)
        {
            // Check if the user is logged in
            if (!_sessionStatus.IsSignedIn && _emailSendSettings.GetAnonymousSendSetting() == AnonymousSend.SendPlainIfNotSignedIn)
            {
                // A signed-out user under any other anonymous send setting passes on as
                // PipelineSend. The flag set here is what ValidateSwitchDisabledForItem checks if
                // it runs later on this item.
                wrapperAbstraction.SwitchDisabledForItem = true;
                return ValidationResult.AnonymousSend;
            }
            return ValidationResult.PipelineSend;
        }
    }
}
