namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Validators
{
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
    using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;
    using System.Linq;

    /// <summary>
    /// Validate LFT backing file
    /// </summary>
    internal sealed class ValidateLftBackingFile : IPipelineValidator
    {
        /// <summary>
        /// Returns if the validator is valid
        /// </summary>
        /// <param name="pipelineContext">Pipeline context</param>
        /// <returns>If the validator is valid</returns>
        public bool Validate(IPipelineContext pipelineContext)
        {
            var item = pipelineContext.WrapperFromContext(nameof(ValidateLftBackingFile));
            // The check passes if any attachment is a backing file or large file mode is active,
            // even when there are no backing files.
            return item.AttachmentsViewModel.Attachments.Any(a => a.IsBackingFile()) || item.AttachmentsViewModel.LargeFileActive;
        }
    }
}
