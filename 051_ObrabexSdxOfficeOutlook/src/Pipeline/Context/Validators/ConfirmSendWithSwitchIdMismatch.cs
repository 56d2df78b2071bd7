/*
 * Send validator that may warn when the item's switch identity doesn't match its sender. It acts
 * only when SwitchIdCheckEnabled returns false: it traces a message-box code and then defers to
 * ContinueSendWithSwitchIdMismatch, where declining the warning cancels the send. In every other
 * case the send continues.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context.Validators
{
    internal sealed class ConfirmSendWithSwitchIdMismatch : SendValidator
    {
        private readonly ITraceSource<SwitchPackagerTraceCodes> _tracer;
        private readonly IEmailSendSettings _emailSendSettings;
        private readonly IObrabexFileReader _obrabexFileReader;
        private readonly IDialogMessageCoordinator _dialogMessageCoordinator;

        public ConfirmSendWithSwitchIdMismatch(
            ITraceSource<SwitchPackagerTraceCodes> tracer, 
            IEmailSendSettings emailSendSettings,
            IObrabexFileReader obrabexFileReader,
            IDialogMessageCoordinator dialogMessageCoordinator
            )
        {
            _tracer = tracer;
            _emailSendSettings = emailSendSettings;
            _obrabexFileReader = obrabexFileReader;
            _dialogMessageCoordinator = dialogMessageCoordinator;
        }

        protected override Result<ValidationResult> ValidateForSend(ISdxItemWrapperAbstraction wrapperAbstraction)
        {
            if (!_emailSendSettings.SwitchIdCheckEnabled())
            {
                // The trace is written before the decision, even when no dialog ends up being
                // shown.
                _tracer.Trace(SwitchPackagerTraceCodes.GenericMessageBox);

                if (!ContinueSendWithSwitchIdMismatch(wrapperAbstraction))
                {
                    return ValidationResult.Cancelled;
                }
            }

            return ValidationResult.PipelineSend;
        }

        private bool ContinueSendWithSwitchIdMismatch(ISdxItemWrapperAbstraction wrapperAbstraction)
        {
            // No warning is shown when the sender-address warning setting is off or the identities
            // match; both paths allow sending.
            if (!_emailSendSettings.SwitchWarnSenderAddressEnabled() || wrapperAbstraction.SwitchIdMatches)
            {
                return true;
            }

            string emailAddress = wrapperAbstraction.SenderEmailAddress;
            return _dialogMessageCoordinator.ShowWarning(
                    _obrabexFileReader["SwitchIdMismatchTile"],
                    string.Format(
                        _obrabexFileReader["SwitchIdMismatchWarn"],
                        string.IsNullOrEmpty(emailAddress) ? "a valid user" : emailAddress.ToLower()));
        }
    }
}
