/*
 * Send validator that, when the session is not signed in, asks the user to sign in and turns the
 * outcome into a validation result. Signed in continues down the pipeline, disabled for the item
 * gives AnonymousSend, and anything else cancels. A signed-in session passes without any dialog.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.SessionManagement;
using Obrabex.ControlLibraries.Authentication.Services;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context.Validators
{
    internal sealed class ConfirmUserIsSignedIn : SendValidator
    {
        private readonly IRequireSessionStatus _requireSessionStatus;
        private readonly IEmailSendSettings _emailSendSettings;
        private readonly IEsiSession _session;
        private readonly ISsoFactory _ssoFactory;

        public ConfirmUserIsSignedIn(IRequireSessionStatus requireSessionStatus, IEmailSendSettings emailSendSettings, IEsiSession session, ISsoFactory ssoFactory)
        {
            _requireSessionStatus = requireSessionStatus;
            _emailSendSettings = emailSendSettings;
            _session = session;
            _ssoFactory = ssoFactory;
        }

        protected override Result<ValidationResult> ValidateForSend(ISdxItemWrapperAbstraction wrapperAbstraction)
        {
            if (!_requireSessionStatus.IsSignedIn)
            {
                // The flag passed to the dialog is true only when the anonymous send setting is
                // SendPlainOnCancel.
                var result = TaskDialogs.SignInUser(_emailSendSettings.GetAnonymousSendSetting() == AnonymousSend.SendPlainOnCancel, _session, _ssoFactory);
                if (result != SignInUserResult.SignedIn)
                {
                    if (result == SignInUserResult.DisabledForItem)
                    {
                        // Setting this flag on the item makes ValidateSwitchDisabledForItem also
                        // return AnonymousSend if it runs on the same item afterwards.
                        wrapperAbstraction.SwitchDisabledForItem = true;
                        return ValidationResult.AnonymousSend;
                    }

                    // Any result other than SignedIn or DisabledForItem cancels the send.
                    return ValidationResult.Cancelled;
                }
            }

            return ValidationResult.PipelineSend;
        }
    }
}
