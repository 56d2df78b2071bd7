/*
 * Attaches the package's container file to the item as a normal attachment named after the
 * container's media label. The start of the attach is traced, and any exception inside the try is
 * reported to the finisher.
 */
using System;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Diagnostics;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.PackageProcessor;

// ReSharper disable InconsistentNaming

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal class AttachSwitchFilePipelineOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            var formattableItem = pipelineContext.WrapperFromContext(Name);
            var packageInfo = pipelineContext.Resolve<IPackageInfo>();
            // The name is built before the try, so a failure here or in the context lookups is not
            // caught by this operation. With media label "ABC" the attachment is named
            // "Email-ABC.switch".
            var attachmentFilename = $"Email-{packageInfo.Container.MediaLabel}.switch";

            try
            {
                pipelineContext.TraceSource.Trace(SwitchPackagerTraceCodes.AttachingSwitchFileToEmailStart);

                formattableItem.AttachmentsViewModel.AddNormalAttachment(packageInfo.ContainerFile, attachmentFilename);
            }
            catch (Exception e)
            {
                pipelineContext.Finisher.Exception(Name, new PipelineOperationException(Name, "Unable to add switch file to wrapper", e))
                    .OperationComplete();
            }
        }

        public override string Name => "AttachSwitchFilePipelineOperation";
    }
}
