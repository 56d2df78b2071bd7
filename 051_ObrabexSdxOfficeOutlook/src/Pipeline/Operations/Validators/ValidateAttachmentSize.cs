/*
 * Lets a message that has backing-file attachments go ahead unless it is too large to submit.
 * Validate returns false when no attachment is a backing file, and true when at least one is and
 * the total size stays within the Exchange submit limit. When the total is over the limit it
 * throws, carrying a message looked up by key through the file reader.
 */
namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Validators
{
    using Obrabex.ControlLibraries.DynamicTextControl.Contract;
    using Obrabex.Libraries.SwitchPackager.Exception;
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Libraries.SwitchPackager.Pipelines.Validators;
    using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Dem;
    using System.Linq;

    /// <summary>
    /// Validate attachment size
    /// </summary>
    internal sealed class ValidateAttachmentSize : IPipelineValidator
    {
        /// <summary>
        /// Looks up display text by key; here it supplies the error text placed in the exception.
        /// </summary>
        private readonly IObrabexFileReader _fileReader;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileReader">File reader</param>
        public ValidateAttachmentSize(IObrabexFileReader fileReader)
        {
            _fileReader = fileReader;
        }

        /// <summary>
        /// Returns if the validator is valid
        /// </summary>
        /// <param name="pipelineContext">Pipeline context</param>
        /// <returns>If the validator is valid</returns>
        public bool Validate(IPipelineContext pipelineContext)
        {
            var item = pipelineContext.WrapperFromContext(nameof(ValidateAttachmentSize));
            var attachmentsProperties = new AttachmentProperties(item);

            // Any stops at the first backing file, and an empty attachment list gives false.
            if (item.AttachmentsViewModel.Attachments.Any(a => a.IsBackingFile()))
            {
                // The comparison is strictly greater-than, so a total exactly equal to the limit
                // still passes.
                if (attachmentsProperties.MessageSizeTotalSizeKb > attachmentsProperties.ExchangeMaxSubmitMessageSize)
                {
                    // Large file plain send
                    throw new PipelineOperationException(nameof(ValidateAttachmentSize), _fileReader["LargeFilePlainSendErrorMessage"]);
                }

                return true;
            }

            return false;
        }
    }
}
