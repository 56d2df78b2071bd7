namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Validators
{
    using Obrabex.Libraries.SessionRequirements;
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;

    /// <summary>
    /// Validate ExpandDistributionLists flag
    /// </summary>
    internal sealed class ValidateRequireExpandedDistributionList : IPipelineValidator
    {
        private readonly IRequirePolicyInformation _requirePolicyInformation;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="requirePolicyInformation">Requires policy information</param>
        public ValidateRequireExpandedDistributionList(IRequirePolicyInformation requirePolicyInformation)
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
            // This reads the policy flag only. The context is not used.
            return _requirePolicyInformation.DemPolicy.RequiresExpandedDistributionLists();
        }
    }
}
