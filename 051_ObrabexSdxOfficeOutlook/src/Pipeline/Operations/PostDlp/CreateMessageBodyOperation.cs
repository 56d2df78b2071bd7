/*
 * Writes the outgoing message as MIME to the file at the upload context's message body path. The
 * MAPI item is first serialized into an in-memory stream. OutlookMimePatcher then reads that
 * stream and writes the patched result to the file, using the compose message's recipients and the
 * DEM configuration's recipient-header flag.
 */
using System.IO;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.Libraries.SwitchPackager.Completors.States;
using Obrabex.Libraries.SwitchPackager.Exception;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Internal.Mapi;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context;
using Obrabex.Sdx.Office.Outlook.Pipeline.Operations.Extensions;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection.Messages;
using Obrabex.Sdx.Office.Outlook.SecureMail;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal class CreateMessageBodyOperation : PipelineOperation
    {
        public override void Process(IPipelineContext pipelineContext)
        {
            var wrapper = pipelineContext.WrapperFromContext(Name);
            var composeMessage = pipelineContext.Resolve<ComposeChangeMessage>();
            var serverUploadContext = pipelineContext.Resolve<ServerUploadContext>();

            using (var stream = new MemoryStream())
            {
                // File.Create truncates any existing file at this path and opens it before
                // serialization. If the MAPI write fails, the file is left empty when the
                // exception leaves the using block.
                using(var fileStream = File.Create(serverUploadContext.MessageBodyPath))
                {
                    var patcher = new OutlookMimePatcher();
                    if (!MapiToMimeStm.Write(wrapper.UnderlyingWrapper, stream))
                    {
                        throw new System.Exception(FileReaderCache.ObrabexFileReader["MessageBodyProblem"]);
                    }

                    // The cast to DEMConfiguration throws InvalidCastException if the upload
                    // context holds another configuration type.
                    patcher.Prepare(stream, fileStream, composeMessage.Content.Recipients, ((DEMConfiguration)serverUploadContext.Configuration).IncludeRecipientHeaders);
                }
            }
        }

        public override string Name => "CreateMessageBodyOperation";
    }
}
