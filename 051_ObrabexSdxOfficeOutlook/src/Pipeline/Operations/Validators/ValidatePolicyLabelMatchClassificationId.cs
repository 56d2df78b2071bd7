namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Validators
{
    using Obrabex.Libraries.SessionRequirements;
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;
    using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
    using System.Linq;

    /// <summary>
    /// Validate provided classification id against label policy
    /// </summary>
    internal sealed class ValidatePolicyLabelMatchClassificationId : IPipelineValidator
    {
        private readonly IRequireClassificationPolicy _requireClassificationPolicy;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="requireClassificationPolicy">Requires a classification policy</param>
        public ValidatePolicyLabelMatchClassificationId(IRequireClassificationPolicy requireClassificationPolicy)
        {
            _requireClassificationPolicy = requireClassificationPolicy;
        }

        /// <summary>
        /// Returns if the validator is valid
        /// </summary>
        /// <param name="pipelineContext">Pipeline context</param>
        /// <returns>If the validator is valid</returns>
        public bool Validate(IPipelineContext pipelineContext)
        {
            var wrapper = pipelineContext.WrapperFromContext(nameof(ValidatePolicyLabelMatchClassificationId));
            // The check fails when the wrapper's ClassificationId matches no label Id in the
            // policy. Ids are compared for exact equality.
            return _requireClassificationPolicy.ProvideClassificationPolicy().Labels.FirstOrDefault(l => l.Id == wrapper.ClassificationId) != null;
        }
    }
}
