/*
 * Removes every attachment from the item's attachments view model, handing the removal to the
 * injected marshaller so that it runs on the main thread.
 */
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;

// ReSharper disable InconsistentNaming

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal sealed class RemoveAllAttachmentsPipelineOperation : PipelineOperation
    {
        private readonly IMarshalObject _marshalObject;

        public RemoveAllAttachmentsPipelineOperation(IMarshalObject marshalObject)
        {
            _marshalObject = marshalObject;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            var wrapper = pipelineContext.WrapperFromContext(Name);

            // The method group is passed uncalled, so the removal is carried out by
            // RunOnMainThread rather than directly in Process.
            _marshalObject.RunOnMainThread(wrapper.AttachmentsViewModel.RemoveAllAttachments);
        }

        public override string Name => "RemoveAllAttachmentsPipelineOperation";
    }
}
