/*
 * Decides whether the user must confirm a send: it returns true only when the confirm-send policy
 * is on and at least one recipient's SMTP address is not whitelisted. The whitelist comes from the
 * same policy as a semicolon-separated string.
 */
namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Validators
{
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;
    using Obrabex.Sdx.Office.Outlook.DataContracts;
    using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
    using System.Collections.Generic;
    using System.Linq;
    using Extensions;

    /// <summary>
    /// Validate confirm send prompt
    /// </summary>
    internal sealed class ValidateConfirmSendPrompt : IPipelineValidator
    {
        private readonly IPolicyProvider _policyProvider;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="policyProvider">Policy provider</param>
        public ValidateConfirmSendPrompt(IPolicyProvider policyProvider)
        {
            _policyProvider = policyProvider;
        }

        /// <summary>
        /// Returns if the validator is valid
        /// </summary>
        /// <param name="pipelineContext">Pipeline context</param>
        /// <returns>If the validator is valid</returns>
        public bool Validate(IPipelineContext pipelineContext)
        {
            // Recipients are resolved before the policy check, so resolution also happens when
            // confirm-send is off.
            var recipients = pipelineContext.Resolve<IEnumerable<Recipient>>();
            if (!_policyProvider.GetConfirmSendPolicy().ConfirmSend)
            {
                return false;
            }

            // A null whitelist setting gives a null array through the null-conditional call, and
            // that null is passed on to IsWhitelisted as it is. Split keeps empty entries, so
            // "a.com;" gives "a.com" and "".
            var whiteList = _policyProvider.GetConfirmSendPolicy().SendDomainWhiteList?.Split(';');
            // With no recipients Any returns false, so no confirmation is asked for.
            return recipients.Any(x => !Dialogs.Extensions.IsWhitelisted(whiteList, x.Smtp));
        }
    }
}
