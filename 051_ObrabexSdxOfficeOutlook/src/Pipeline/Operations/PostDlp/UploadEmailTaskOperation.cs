/*
 * Builds an upload email task from the server upload context and the package media info, listing
 * every file node in the mail composition container as a source file. The finished task is added
 * to the injected session's tasks.
 */
using System.IO;
using System.Linq;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SwitchPackager.Pipelines;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Office.Outlook.Pipeline.Builders;
using Obrabex.Sdx.Office.Outlook.Pipeline.Context;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Operations.PostDlp
{
    internal class UploadEmailTaskOperation : PipelineOperation
    {
        private readonly IEsiSession _session;

        public UploadEmailTaskOperation(IEsiSession session)
        {
            _session = session;
        }

        public override void Process(IPipelineContext pipelineContext)
        {
            var packageInfo = pipelineContext.Resolve<PackageInfo>();
            var container = pipelineContext.MailCompositionContainer.Container;

            var uploadContext = pipelineContext.Resolve<ServerUploadContext>();

            var uploadEmailTaskBuilder = UploadEmailTaskBuilder.Create()
                .WithId(uploadContext.Id)
                .WithMediaInfo(packageInfo.GetMediaInfo())
                .WithSourceFiles(SourceFilesInContainer(container))
                .WithFilename(uploadContext.MessageBodyPath)
                .WithAdditionalFilesPath(Path.Combine(uploadContext.TempPath, "files"));

            // The explicit cast produces the finished UploadEmailTask from the configured builder.
            var uploadEmailTask = (UploadEmailTask) uploadEmailTaskBuilder;

            _session.Tasks().Add(uploadEmailTask);
        }

        private SourceFile[] SourceFilesInContainer(IContainer container)
        {
            // Walks every entry under the root recursively and drops entries that are not
            // IFileNode. Each remaining file becomes a SourceFile holding its name and the string
            // form of its stream's source hint.
            var fileEntries = container.Root.EntriesRecursive
                .Select(x => x as IFileNode)
                .Where(x => x != null);

            return fileEntries
                .Select(@file => new SourceFile
                {
                    Name = @file.Name,
                    SourceLocation = @file.FindStream().SourceHint.ToString()
                })
                .ToArray();
        }

        public override string Name => "UploadEmailTaskOperation";
    }
}
