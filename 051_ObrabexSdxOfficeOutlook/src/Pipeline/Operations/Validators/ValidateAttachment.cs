namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Validators
{
    using Obrabex.Libraries.SwitchPackager.Abstractions;
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;

    /// <summary>
    /// Validate attachment
    /// </summary>
    internal sealed class ValidateAttachment : IPipelineValidator
    {
        /// <summary>
        /// Returns if the validator is valid
        /// </summary>
        /// <param name="pipelineContext">Pipeline context</param>
        /// <returns>If the validator is valid</returns>
        public bool Validate(IPipelineContext pipelineContext)
        {
            var item = pipelineContext.Resolve<ISdxAttachmentWrapperAbstraction>();

            // Skip inline attachments and remote files that have been uploaded
            if (item.IsInlineAttachment() || item.IsRemoteFile())
            {
                // A false result makes the pipeline skip this attachment, so it is not processed.
                return false;
            }

            return true;
        }
    }
}
