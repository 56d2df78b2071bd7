/*
 * Creates the ServerUploadContext that later upload operations resolve. It picks a temp directory
 * for the message's container, gives the upload a fresh GUID, and places the body file at
 * MessageBody.eml inside that directory. The configuration comes from the DemInfo mechanism in the
 * context.
 */
using Obrabex.Libraries.SwitchPackager;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.Pipeline.Builders;
using System;
using System.IO;
using ServerUpload = Obrabex.Sdx.Office.Outlook.Pipeline.Context.ServerUploadContext;
using ClientPolicies = Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal class PrepareServerUploadOperation : PipelineOperation
    {
        private readonly ITempPathGenerator _tempPathGenerator;

        public PrepareServerUploadOperation(ITempPathGenerator tempPathGenerator)
        {
            _tempPathGenerator = tempPathGenerator;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            var demInfo = pipelineContext.Resolve<DemInfo>();
            var containerId = pipelineContext.MailCompositionContainer.ContainerId;

            // AddAttachmentPipelineOperation also calls ForPackage with the container ID, for its
            // temporary attachment copies.
            var tempPath = _tempPathGenerator.ForPackage(containerId);

            // The as cast yields null when the mechanism's configuration is not a
            // ServerUpload_DEMConfiguration, and that null is passed on to the builder.
            var serverUploadContext = (ServerUpload) ServerUploadContextBuilder.Create()
                .WithConfiguration(demInfo.Mechanism.Configuration as ClientPolicies.ServerUpload_DEMConfiguration)
                .WithContainerId(containerId)
                .WithId(Guid.NewGuid())
                .WithTempPath(tempPath)
                .WithBodyPath(Path.Combine(tempPath, "MessageBody.eml"));

            pipelineContext.Add(serverUploadContext);
        }

        public override string Name => "PrepareServerUploadOperation";
    }
}
