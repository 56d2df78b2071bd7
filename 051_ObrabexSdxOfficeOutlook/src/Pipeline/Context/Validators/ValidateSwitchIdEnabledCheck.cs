/*
 * When settings enable the switch-id check, traces the item's sender address and the signed-in
 * account's user principal name. It then fails the send with a mismatch fault if the item reports
 * that its switch id does not match. On a match, or with the check disabled, it returns
 * PipelineSend.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Pipelines.Senders;
using Obrabex.Sdx.Office.Outlook.Faults;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Libraries.Configuration.PolicySettings;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context.Validators
{
    internal sealed class ValidateSwitchIdEnabledCheck : SendValidator
    {
        private readonly IEmailSendSettings _emailSendSettings;
        private readonly IRequireUserAccountInfo _requireUserAccount;
        private readonly ITraceSource<SwitchPackagerTraceCodes> _tracer;

        public ValidateSwitchIdEnabledCheck(ITraceSource<SwitchPackagerTraceCodes> tracer, IEmailSendSettings emailSendSettings, IRequireUserAccountInfo requireUserAccount)
        {
            _emailSendSettings = emailSendSettings;
            _requireUserAccount = requireUserAccount;
            _tracer = tracer;
        }

        protected override Result<ValidationResult> ValidateForSend(ISdxItemWrapperAbstraction wrapperAbstraction)
        {
            if (_emailSendSettings.SwitchIdCheckEnabled())
            {
                var senderEmail = wrapperAbstraction.SenderEmailAddress;
                // Both addresses are used only for tracing and for the fault message; the pass or
                // fail decision rests solely on SwitchIdMatches.
                var userEmail = _requireUserAccount.UserAccountInfo.UserPrincipalName;
                _tracer.Trace(SwitchPackagerTraceCodes.ValidateSwitchIdCheck, senderEmail, userEmail);
                if (!wrapperAbstraction.SwitchIdMatches)
                {
                    // A null or empty sender is shown as "a valid user"; any other sender is
                    // lowercased using the current culture's rules.
                    return new SwitchIdMismatchFault(FaultSource.Create(), string.IsNullOrEmpty(senderEmail) ? "a valid user" : senderEmail.ToLower(), userEmail);
                }
                // Traced only on success, because a mismatch returns before this line.
                _tracer.Trace(SwitchPackagerTraceCodes.ValidateSwitchIdCheckSuccess);
            }

            return ValidationResult.PipelineSend;
        }
    }
}
