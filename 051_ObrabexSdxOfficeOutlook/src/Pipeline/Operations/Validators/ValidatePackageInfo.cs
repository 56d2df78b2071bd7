namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Validators
{
    using System;
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;

    /// <summary>
    /// Validate if the package has media id
    /// </summary>
    internal class ValidatePackageInfo : IPipelineValidator
    {
        /// <summary>
        /// Returns if the validator is valid
        /// </summary>
        /// <param name="pipelineContext">Pipeline context</param>
        /// <returns>If the validator is valid</returns>
        public bool Validate(IPipelineContext pipelineContext)
        {
            var packageInfo = pipelineContext.Resolve<Sdx.PackageProcessor.IPackageInfo>();
            // A missing MediaId throws rather than returning false, so the pipeline fails instead
            // of skipping a step.
            if (packageInfo.MediaId == null)
            {
                throw new ArgumentNullException(nameof(ValidatePackageInfo));
            }

            return true;
        }
    }
}
