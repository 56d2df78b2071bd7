/*
 * Turns off large file transfer on the item's attachments, then visits each attachment. A
 * backing-file attachment is replaced by a normal attachment of its original file; any other
 * attachment is restored. A failure on one attachment is traced with its display name and the loop
 * continues. A failure outside the loop goes to the finisher.
 */
using System;
using System.Linq;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core.ExtensionMethods;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.Send.Abstractions;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
// ReSharper disable InconsistentNaming

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal class ReplaceLocalBackingFilePipelineOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            var sdxItemWrapper = pipelineContext.WrapperFromContext(Name);

            try
            {
                // This runs before any attachment is touched; if it throws, no attachment is
                // processed.
                sdxItemWrapper.AttachmentsViewModel.DisableLargeFileTransfer();

                HandleAttachments(sdxItemWrapper, pipelineContext.TraceSource);
            }
            catch (Exception e)
            {
                pipelineContext.Finisher.Exception(Name, new PipelineOperationException(Name, "Unable to replace local backing file attachments", e))
                    .OperationComplete();
            }
        }

        /// <summary>
        /// Example: with attachments [backing A, normal B], A's original file is added and A is
        /// removed, then B is restored. The newly added attachment is not visited, because the loop
        /// walks the snapshot.
        /// </summary>
        private static void HandleAttachments(ISdxItemWrapperAbstraction sdxItemWrapper, ITraceSource<SwitchPackagerTraceCodes> traceSource)
        {
            // ToArray as backing file replacement may consist of deleting and adding 
            // attachments from the wrappers which cause us to modify the attachments collection
            foreach (var attach in sdxItemWrapper.AttachmentsViewModel.Attachments.ToArray())
            {
                try
                {
                    if (attach.IsBackingFile())
                    {
                        var originalFileLocation = attach.GetOriginalFileLocation();
                        // The original file is added once, then the backing attachment removed.
                        sdxItemWrapper.AttachmentsViewModel.AddNormalAttachment(originalFileLocation, null);
                        attach.Remove();
                    }
                    else
                    {
                        attach.Restore();
                    }
                }
                catch (Exception e)
                {
                    // Per-attachment failures never reach the finisher, so the operation completes
                    // normally even when some attachments were left as they were.
                    traceSource.Trace(SwitchPackagerTraceCodes.RemovalOfFakeAttachmentsFromOutlookFailed, attach.DisplayName, e.ToString());
                }
            }
        }

        public override string Name => "ReplaceLocalBackingFilePipelineOperation";
    }
}
