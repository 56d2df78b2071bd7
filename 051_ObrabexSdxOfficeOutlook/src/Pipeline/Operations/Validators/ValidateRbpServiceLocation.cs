namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Validators
{
    using Obrabex.Libraries.SessionRequirements;
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;

    /// <summary>
    /// Validate RbpServiceLocation is configured in Threat Protection
    /// </summary>
    internal sealed class ValidateRbpServiceLocation : IPipelineValidator
    {
        private readonly IRequireThreatProtectionPolicy _requireThreatProtectionPolicy;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="requireThreatProtectionPolicy">Requires threat protection policy</param>
        public ValidateRbpServiceLocation(IRequireThreatProtectionPolicy requireThreatProtectionPolicy)
        {
            _requireThreatProtectionPolicy = requireThreatProtectionPolicy;
        }

        /// <summary>
        /// Returns if the validator is valid
        /// </summary>
        /// <param name="pipelineContext">Pipeline context</param>
        /// <returns>If the validator is valid</returns>
        public bool Validate(IPipelineContext pipelineContext)
        {
            // Null-conditional access treats a missing policy, a missing location or an empty host
            // as invalid.
            return !string.IsNullOrEmpty(_requireThreatProtectionPolicy.ProvideThreatProtection()?.RbpServiceLocation?.IdnHost);
        }
    }
}
