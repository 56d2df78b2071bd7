/*
 * Copies message attachments into the mail composition container when no entry in the container
 * already has the same name. Process walks the wrapper's attachment list and skips inline
 * attachments, remote files and any attachment whose display name matches an entry anywhere in the
 * container tree. Each remaining attachment is added either from its original file location or
 * from a temporary copy saved under the package's temp path. An exception from any attachment ends
 * the loop and is reported through the context's finisher as the completion of this operation.
 */
namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PreDlp
{
    using Obrabex.Libraries.ProtectionAbstraction.Containers;
    using Obrabex.Libraries.SwitchPackager;
    using Obrabex.Libraries.SwitchPackager.Diagnostics;
    using Obrabex.Libraries.SwitchPackager.Exception;
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using Obrabex.Libraries.SwitchPackager.Pipelines.Context;
    using Obrabex.Sdx.Container;
    using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
    using System;
    using System.IO;
    using Wrappers.Interfaces;

    /// <summary>
    /// Add missing attachments to the container.
    /// These attachments have not been processed by the DLP and are not present in the cache.
    /// </summary>
    internal sealed class AddMissingAttachmentsPipelineOperation : PipelineOperation
    {
        /// <summary>
        /// Builds container entries from a file path; both the backing-file branch and the
        /// saved-copy branch add through it.
        /// </summary>
        private readonly IContainerCreator _containerCreator;
        /// <summary>
        /// Supplies the per-package base path under which copies of attachments without a backing
        /// file are written.
        /// </summary>
        private readonly ITempPathGenerator _tempPathGenerator;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="containerCreator">Container creator</param>
        /// <param name="tempPathGenerator">Temp path generator</param>
        public AddMissingAttachmentsPipelineOperation(IContainerCreator containerCreator, ITempPathGenerator tempPathGenerator)
        {
            _containerCreator = containerCreator;
            _tempPathGenerator = tempPathGenerator;
        }

        /// <summary>
        /// Process the pipeline operation
        /// </summary>
        /// <param name="pipelineContext">Pipeline context</param>
        public override void Process(IPipelineContext pipelineContext)
        {
            var item = pipelineContext.WrapperFromContext(Name);
            var mailCompositionContainer = pipelineContext.MailCompositionContainer;

            try
            {
                foreach (ISdxAttachmentWrapper attachment in item.AttachmentsViewModel.Attachments)
                {
                    // The attachment is added only when all three tests pass; for example, an
                    // attachment named "report.pdf" is skipped if the container already has an
                    // entry "REPORT.PDF", because the name match ignores case.
                    if (!AttachmentExistsInContainer(attachment.DisplayName, mailCompositionContainer.Container) && !attachment.IsInlineAttachment() && !attachment.IsRemoteFile())
                    {
                        // The trace is written once for each attachment that is about to be added.
                        pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.RetryAddDateSent);

                        if (attachment.IsBackingFile())
                        {
                            // A backing file is added straight from its original location with its
                            // known size, so no temporary copy is written for it.
                            _containerCreator.AddAttachmentToContainer(mailCompositionContainer.Container, attachment.GetOriginalFileLocation(), attachment.DisplayName, attachment.Size);
                        }
                        else
                        {
                            // Each copy gets a new GUID in "n" format (32 hex digits, no hyphens)
                            // as its file name, so two attachments with the same display name
                            // cannot overwrite each other on disk; the display name is passed
                            // separately as the entry name.
                            string tempAttachmentLocation = Path.Combine(_tempPathGenerator.ForPackage(mailCompositionContainer.ContainerId), Guid.NewGuid().ToString("n"));
                            attachment.SaveAsFile(tempAttachmentLocation, false);
                            _containerCreator.AddAttachmentToContainer(mailCompositionContainer.Container, tempAttachmentLocation, attachment.DisplayName);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                // In this method the operation is only signalled complete on failure; the success
                // path returns without calling Completion.
                Completion.OperationComplete(
                    pipelineContext.Finisher.Exception(Name,
                    new PipelineOperationException(Name, "Unable to add missing attachments to container", e)));
            }
        }

        /// <summary>
        /// Searches every entry at any depth below the container root with invariant-culture,
        /// case-insensitive equality and returns true on the first match; an empty container gives
        /// false.
        /// </summary>
        private static bool AttachmentExistsInContainer(string attachmentName, IContainer container)
        {
            foreach (var item in container.Root.EntriesRecursive)
            {
                if (attachmentName.Equals(item.Name, StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Operation name
        /// </summary>
        public override string Name => "AddMissingAttachmentsPipelineOperation";
    }
}
