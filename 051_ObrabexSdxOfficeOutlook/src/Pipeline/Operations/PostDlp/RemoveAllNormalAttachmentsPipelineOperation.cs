/*
 * Removes the item's normal attachments and then saves the item, with no marshalling and no error
 * handling.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
// ReSharper disable InconsistentNaming

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal class RemoveAllNormalAttachmentsPipelineOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            var sdxItemWrapper = pipelineContext.WrapperFromContext(Name);
            sdxItemWrapper.AttachmentsViewModel.RemoveAllNormalAttachments();
            // Saving after the removal makes the stored item reflect the removed attachments.
            sdxItemWrapper.Save();
        }

        public override string Name => "RemoveAllNormalAttachmentsPipelineOperation";
    }
}
