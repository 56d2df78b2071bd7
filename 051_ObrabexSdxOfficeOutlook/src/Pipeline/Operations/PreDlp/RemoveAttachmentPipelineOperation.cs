/*
 * Removes the resolved attachment from the mail's composition container, using the mapped ID that
 * AddAttachmentPipelineOperation stored, and then disposes the attachment wrapper. Failures end
 * the pipeline with an exception result.
 */
using System;
using Obrabex.Libraries.ProtectionAbstraction.Containers;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;
using IContainer = Obrabex.Sdx.Container.IContainer;
using Obrabex.Libraries.SwitchPackager.Abstractions;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Libraries.SwitchPackager.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PreDlp
{
    internal class RemoveAttachmentPipelineOperation : PipelineOperation
    {
        private readonly IContainerCreator _containerCreator;
        private readonly IMarshalObject _marshalObject;

        public RemoveAttachmentPipelineOperation(IContainerCreator containerCreator, IMarshalObject marshalObject)
        {
            _containerCreator = containerCreator;
            _marshalObject = marshalObject;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            var container = pipelineContext.MailCompositionContainer.Container;

            var wrapper = pipelineContext.WrapperFromContext(Name);

            try
            {
                var att = pipelineContext.Resolve<ISdxAttachmentWrapperAbstraction>();

                pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.AttachmentCopied);

                // A mapped ID of 0 is treated as never added, so only the dispose runs.
                if (att.MappedId != (uint) 0)
                {
                    _containerCreator.RemoveAttachmentFromContainer(container, att.MappedId);
                }

                // Dispose is skipped when the removal throws, because control jumps straight to
                // the catch.
                att.Dispose();
            }
            catch (Exception e)
            {
                // The wrapped exception keeps the original error as its cause.
                pipelineContext.Finisher.Exception(Name,
                    new PipelineOperationException(Name, "Unable to remove attachment from container", e)).OperationComplete();
            }
        }
        public override string Name => "RemoveAttachmentPipelineOperation";
    }
}
