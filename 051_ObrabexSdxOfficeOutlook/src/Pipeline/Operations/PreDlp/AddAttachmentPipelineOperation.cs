/*
 * Adds the attachment resolved from the pipeline context to the mail's composition container. The
 * returned mapped ID is stored on the attachment wrapper, and RemoveAttachmentPipelineOperation
 * later uses it to remove the attachment. An attachment backed by a file on disk is added from
 * that file together with its size. Any other attachment is first saved to a new file in the
 * package's temp directory. Failures do not propagate; they end the pipeline through the finisher.
 */
using System;
using Obrabex.Libraries.ProtectionAbstraction.Containers;
using Obrabex.Libraries.SwitchPackager;
using Obrabex.Libraries.SwitchPackager.Abstractions;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context;
using System.IO;
using Obrabex.Libraries.SwitchPackager.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PreDlp
{
    internal sealed class AddAttachmentPipelineOperation : PipelineOperation
    {
        private readonly ITempPathGenerator _tempPathGenerator;
        private readonly IContainerCreator _containerCreator;

        public AddAttachmentPipelineOperation(
            IContainerCreator containerCreator,
            ITempPathGenerator tempPathGenerator)
        {
            _containerCreator = containerCreator;
            _tempPathGenerator = tempPathGenerator;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            var mailContainer = pipelineContext.MailCompositionContainer;

            try
            {
                var wrapper = pipelineContext.Resolve<ISdxAttachmentWrapperAbstraction>();

                pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.AttachmentCopied);

                // A backing file is added from its own location, so no temporary copy is made.
                if (wrapper.IsBackingFile())
                {
                    wrapper.MappedId = _containerCreator.AddAttachmentToContainer(mailContainer.Container,
                        wrapper.OriginalFileLocation(), wrapper.DisplayName, wrapper.Size);
                }
                else
                {
                    // The file is named with a fresh GUID without hyphens, so attachments with the
                    // same display name do not overwrite each other.
                    var tempFile = Path.Combine(_tempPathGenerator.ForPackage(mailContainer.ContainerId),
                        Guid.NewGuid().ToString("n"));
                    
                    wrapper.SaveAsFile(tempFile);
                    
                    wrapper.MappedId = _containerCreator.AddAttachmentToContainer(mailContainer.Container,
                        tempFile, wrapper.DisplayName);
                }
            }
            catch (OutlookObjectDisposedException)
            {
                // A disposed Outlook attachment ends the pipeline with an attachment-disposed
                // result instead of an error result.
                pipelineContext.Finisher.AttachmentDisposed(Name).OperationComplete();
            }
            catch (Exception e)
            {
                // Any other failure is wrapped in a PipelineOperationException, with the original
                // exception as its cause.
                pipelineContext.Finisher.Exception(Name,
                    new PipelineOperationException(Name, "Unable to add attachment to container", e)).OperationComplete();
            }
        }

        public override string Name => "AddAttachmentPipelineOperation";
    }
}
