namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Validators
{
    using Obrabex.Libraries.SessionRequirements;
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;
    using System;

    /// <summary>
    /// Validate user account is not null
    /// </summary>
    internal class ValidateUserAccount : IPipelineValidator
    {
        private readonly IRequireUserAccountInfo _requireUserAccount;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="requireUserAccount">Requires user account info</param>
        public ValidateUserAccount(IRequireUserAccountInfo requireUserAccount)
        {
            _requireUserAccount = requireUserAccount;
        }

        /// <summary>
        /// Returns if the validator is valid
        /// </summary>
        /// <param name="pipelineContext">Pipeline context</param>
        /// <returns>If the validator is valid</returns>
        public bool Validate(IPipelineContext pipelineContext)
        {
            // A missing account throws and fails the pipeline instead of quietly skipping.
            if (_requireUserAccount.UserAccountInfo == null)
            {
                throw new ArgumentNullException(nameof(ValidateUserAccount));
            }

            return true;
        }
    }
}
