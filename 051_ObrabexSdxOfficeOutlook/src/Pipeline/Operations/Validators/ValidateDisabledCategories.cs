namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Validators
{
    using Obrabex.Libraries.Configuration.PolicySettings;
    using Obrabex.Libraries.SwitchPackager.Diagnostics;
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;
    using Extensions;

    /// <summary>
    /// Should validate disabled categories
    /// </summary>
    internal sealed class ValidateDisabledCategories : IPipelineValidator
    {
        private readonly ICategorySettings _categorySettings;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="categorySettings">Category settings</param>
        public ValidateDisabledCategories(ICategorySettings categorySettings)
        {
            _categorySettings = categorySettings;
        }

        /// <summary>
        /// Returns if the validator is valid
        /// </summary>
        /// <param name="pipelineContext">Pipeline context</param>
        /// <returns>If the validator is valid</returns>
        public bool Validate(IPipelineContext pipelineContext)
        {
            // The cast fails if the setting has no value. When categories are disabled the skip is
            // traced before returning false.
            if ((bool)_categorySettings.OutlookDisableCategories)
            {
                pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.CategorisationIgnored);
                return false;
            }

            return true;
        }
    }
}
