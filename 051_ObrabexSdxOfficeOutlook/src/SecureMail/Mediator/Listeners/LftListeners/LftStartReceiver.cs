/*
 * Starts a large file transfer for a correlation id. It builds one downloader per requested file
 * and registers them as a process in the shared download container, unless the id is already
 * registered. It then downloads that process's files one at a time, in request order. A completion
 * carrying the last file's path is emitted only if every download succeeds and the process was
 * neither cancelled nor stopped from sending messages. The container's WaitingForMessages signal
 * is set afterwards whether or not the downloads succeeded, and all of this runs synchronously
 * inside Handle.
 */
using MediatR;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using Obrabex.Sdx.Office.Outlook.SecureMail.LargeFileTransfer;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.LftEmitters;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Lft;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.LftListeners
{
    internal sealed class LftStartReceiver : INotificationHandler<LftStartMessage>
    {
        private readonly ILftDownloadContainer _downloadContainer;
        private readonly ILftEmitterProvider _emitterProvider;

        public LftStartReceiver(ILftDownloadContainer downloadContainer, ILftEmitterProvider emitterProvider)
        {
            _downloadContainer = downloadContainer;
            _emitterProvider = emitterProvider;
        }

        public Task Handle(LftStartMessage request, CancellationToken cancellationToken)
        {
            CreateLftProcess(request);

            DownloadAllFiles(request);

            // A failed download returns normally from DownloadAllFiles, so this signal is still
            // reached; only an exception thrown during downloading would skip it.
            _downloadContainer.WaitingForMessages.Set();
            
            return Task.FromResult(true);
        }

        private void DownloadAllFiles(LftStartMessage request)
        {
            // For a repeated start with an id that is already registered, this is the earlier
            // process, so the new message's files are ignored and the existing downloaders run
            // again.
            var options = _downloadContainer.Container[request.CorrelationId];

            foreach (var downloader in options.LftDownloaders)
            {
                // ActiveDownloader is updated before each DownloadFile call, so the process always
                // refers to the downloader that is currently running.
                options.ActiveDownloader = downloader;
                var failed = false;

                // MatchNone runs the lambda only when DownloadFile returns no value. For example,
                // with three files where the second fails, the third is never started and no
                // completion is emitted.
                downloader.DownloadFile(request.CorrelationId).MatchNone(_ => failed = true);

                if (failed)
                {
                    return;
                }
            }

            // This check runs once, after all the downloads. Cancel sets Cancelled, and
            // StopMessages from the background receiver clears SendMessages; either one suppresses
            // the completion.
            if (options.Cancelled || !options.SendMessages)
            {
                return;
            }

            // With no files in the request, Last() throws InvalidOperationException here unless
            // one of the checks above has already returned.
            var name = options.LftDownloaders.Last().FilePath;

            _emitterProvider.Complete().Emit(name, request.CorrelationId);
        }

        private void CreateLftProcess(LftStartMessage request)
        {
            // An existing process is left untouched, so a duplicate start cannot replace
            // downloaders that are already registered.
            if (_downloadContainer.Container.ContainsKey(request.CorrelationId))
            {
                return;
            }

            var downloader = new List<ILftDownloader>();

            foreach (LftDownloadInfo info in request.Files)
            {
                downloader.Add(new LftDownloader(
                    info.Reader,
                    info.NodeId,
                    info.FilePath,
                    info.Open,
                    _emitterProvider));
            }

            _downloadContainer.Container[request.CorrelationId] = new LftDownloadProcess(downloader);
        }
    }
}
