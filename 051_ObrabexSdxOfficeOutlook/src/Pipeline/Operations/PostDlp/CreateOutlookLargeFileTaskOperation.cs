/*
 * Builds an OutlookLargeFileTask from the server upload context, the package info, the compose
 * message and the Outlook item, then adds it to the pipeline context.
 * LftAddInlineAttachmentsOperation and LftSendOperation both resolve that task from the context,
 * so this operation must run before either of them.
 */
using System;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.Pipeline.Builders;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal class CreateOutlookLargeFileTaskOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            var item = pipelineContext.WrapperFromContext(Name).UnderlyingWrapper;

            var serverUploadContext = pipelineContext.Resolve<ServerUploadContext>();
            var packageInfo = pipelineContext.Resolve<PackageInfo>();
            var composeMessage = pipelineContext.Resolve<ComposeChangeMessage>();

            // Guid.Parse throws if EmailIdentifier is null or is not a GUID, and nothing here
            // catches it. The null-conditional reads pass null when the item has no send-using
            // account or no sender, instead of throwing.
            var task = OutlookLargeFileTaskBuilder.Create()
                .WithId(serverUploadContext.Id)
                .WithOpinionContextId(Guid.Parse(composeMessage.EmailIdentifier))
                .WithMediaInfo(packageInfo.GetMediaInfo())
                .WithTemporaryDirectory(serverUploadContext.TempPath)
                .WithSenderSmtpAccountAddress(item.SendUsingAccount?.SmtpAddress)
                .WithSenderAddress(item.Sender?.Address)
                .WithRecipients(composeMessage.Content.Recipients)
                .WithReadReceiptRequested(item.ReadReceiptRequested)
                .WithImportance(item.Importance)
                .WithRemoveOnComplete(true)
                .Build();

            pipelineContext.Add(task);
        }

        public override string Name => "CreateOutlookLargeFileTaskOperation";
    }
}
