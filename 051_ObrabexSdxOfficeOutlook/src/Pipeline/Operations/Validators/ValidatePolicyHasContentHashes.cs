namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Validators
{
    using Obrabex.Libraries.SessionRequirements;
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;

    /// <summary>
    /// Checks a content hash stream is passed back from DEM container.
    /// </summary>
    internal sealed class ValidatePolicyHasContentHashes : IPipelineValidator
    {
        private readonly IRequirePolicyInformation _requirePolicyInformation;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="requirePolicyInformation">Requires policy information</param>
        public ValidatePolicyHasContentHashes(IRequirePolicyInformation requirePolicyInformation)
        {
            _requirePolicyInformation = requirePolicyInformation;
        }

        /// <summary>
        /// Returns if the validator is valid
        /// </summary>
        /// <param name="pipelineContext">Pipeline context</param>
        /// <returns>If the validator is valid</returns>
        public bool Validate(IPipelineContext pipelineContext)
        {
            // This depends only on the DEM policy. The pipeline context is not read.
            return _requirePolicyInformation.DemPolicy.HasContentHashes();
        }
    }
}
