/*
 * Decides whether categories may be applied for the message's classification label. It finds the
 * policy label whose id equals the wrapper's classification id and returns false when there is
 * none. It also returns false, after tracing the label id, when that id contains any entry of the
 * semicolon-separated disable list from category settings. In every other case, including an empty
 * list, it returns true.
 */
namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Validators
{
    using Obrabex.Libraries.Configuration.PolicySettings;
    using Obrabex.Libraries.SessionRequirements;
    using Obrabex.Libraries.SwitchPackager.Diagnostics;
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;
    using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
    using System;
    using System.Linq;

    /// <summary>
    /// Should validate disabled categories for labels
    /// </summary>
    internal class ValidateDisabledCategoriesForLabels : IPipelineValidator
    {
        private readonly IRequireClassificationPolicy _requireClassificationPolicy;
        private readonly ICategorySettings _categorySettings;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="requireClassificationPolicy">Requires a classification policy</param>
        /// <param name="categorySettings">Category Settings</param>
        public ValidateDisabledCategoriesForLabels(IRequireClassificationPolicy requireClassificationPolicy,
                                                   ICategorySettings categorySettings)
        {
            _requireClassificationPolicy = requireClassificationPolicy;
            _categorySettings = categorySettings;
        }

        /// <summary>
        /// Returns if the validator is valid
        /// </summary>
        /// <param name="pipelineContext">Pipeline context</param>
        /// <returns>If the validator is valid</returns>
        public bool Validate(IPipelineContext pipelineContext)
        {
            // The classification policy is fetched on every call to Validate.
            var classificationPolicy = _requireClassificationPolicy.ProvideClassificationPolicy();
            var offenderSelector = pipelineContext.WrapperFromContext(nameof(ValidateDisabledCategoriesForLabels));
            // Ids are compared with ==, which is exact and case-sensitive; the first matching
            // label is used.
            var label = classificationPolicy.Labels.FirstOrDefault(l => l.Id == offenderSelector.ClassificationId);
            if (label == null)
            {
                return false;
            }

            var categories = _categorySettings.OutlookDisableCategoriesForLabels.Value;
            // A null or empty disable list disables nothing, so any known label is allowed.
            if (string.IsNullOrEmpty(categories))
            {
                return true;
            }

            // Empty entries are removed because IndexOf with an empty string returns 0, which
            // would match every label; for example, "Secret;;" gives only "Secret".
            var disableifLabels = categories.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            // This is a substring test that ignores case: the entry "conf" matches the label id
            // "Confidential-Internal", so that label is refused.
            var matchingLabel = disableifLabels.Any(l => (label.Id.IndexOf(l, StringComparison.OrdinalIgnoreCase) >= 0));

            if (!matchingLabel)
            {
                return true;
            }

            // The refused label's id goes into the trace so the skipped categorisation can be
            // traced back to it.
            pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.CategorisationForLabelsIgnored, label.Id);
            return false;
        }
    }
}
