/*
 * Extracts one file node from a container reader to a path on disk, reporting progress and errors
 * through emitters. DownloadFile runs the extraction with a Progress callback that can block on
 * PauseEvent, throttles progress messages and reports cancellation from the token that Cancel
 * sets. Whatever the outcome, it releases the download lock keyed by the container's root node id,
 * opens the extracted file if asked to, and publishes the final state in DownloadState. A
 * cancelled or failed run deletes the partial file.
 */
using Obrabex.ControlLibraries.PreviewPane.Models;
using Optional;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.SecureMail;
using Obrabex.ControlLibraries.SecureMail.ViewModels;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.LftEmitters;
using Obrabex.Sdx.PackageProcessor;
using System;
using System.IO;
using System.Threading;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Downloader for Large File Transfer (LFT).
    /// </summary>
    internal sealed class LftDownloader : ILftDownloader
    {
        /// <summary>
        /// Adapts a delegate to IExtractProgress: the extractor passes the bytes done so far, and
        /// the delegate's result is returned as ShouldCancel.
        /// </summary>
        private class Progress : IExtractProgress
        {
            private readonly Func<long, bool> _action;

            public Progress(Func<long, bool> action)
            {
                _action = action;
            }

            public bool ShouldCancel(long done)
            {
                return _action.Invoke(done);
            }
        }

        /// <summary>
        /// Set by Cancel or by the explicit CleanUp. There is only one instance, so once it is
        /// cancelled the downloader stays cancelled and any later DownloadFile call ends at once.
        /// </summary>
        private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

        private readonly IContainerReader _reader;
        private readonly uint _nodeId;
        private readonly string _filePath;
        private readonly bool _open;
        private readonly ILftEmitterProvider _messageEmitter;
        /// <summary>
        /// Holds default(LftState) until DownloadFile sets the outcome of a run.
        /// </summary>
        private LftState _downloadState;

        public LftDownloader(IContainerReader reader, uint nodeId, string filePath, bool open, ILftEmitterProvider messageEmitter)
        {
            _reader = reader;
            _nodeId = nodeId;
            _filePath = filePath;
            _open = open;
            _messageEmitter = messageEmitter;
        }

        public AttachmentStateEventArgs DownloadState { get; private set; }
        /// <summary>
        /// Starts signalled. Resetting it blocks the extraction inside the progress callback until
        /// it is set again.
        /// </summary>
        public ManualResetEventSlim PauseEvent { get; set; } = new ManualResetEventSlim(true);
        public bool SendMessages { get; set; } = true;

        /// <summary>
        /// Throttles progress messages. Starting above 500 makes the first callback emit at once.
        /// After each emit the counter is 0, and the post-increment test passes only when the old
        /// value is 501, so later messages go out once every 502 callbacks.
        /// </summary>
        private int _callCount = 501;

        /// <summary>
        /// Returns Some(true) on success and also after a cancellation, because that path leaves
        /// downloadError null. Only other exceptions produce None carrying the exception, after an
        /// error message has been emitted.
        /// </summary>
        public Option<bool, Exception> DownloadFile(Guid progressId)
        {
            var extractor = new NodeExtractor(_reader);
            Exception downloadError = null;

            try
            {
                if (_tokenSource.IsCancellationRequested)
                {
                    throw new OperationCanceledException();
                }

                // LengthUncompressed falls back to 0 when it is null. A node that is not an
                // IFileNode makes the cast throw, which ends in the Failed state.
                string fileSize = Utilities.SizeSuffix(((IFileNode)_reader.Find(_nodeId)).LengthUncompressed ?? 0);
                Progress progress = CreateProgress(_messageEmitter, progressId, fileSize);

                extractor.ExtractNode(_nodeId, _filePath, progress);
                // Extraction can return normally after the callback has reported cancellation, so
                // the token is checked here, and the throw routes that case into the cancellation
                // handler.
                if (!_tokenSource.IsCancellationRequested)
                {
                    _downloadState = LftState.Downloaded;
                }
                else
                {
                    _tokenSource?.Token.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException canceled)
            {
                // A cancelled download goes back to Available, and its partial file is removed.
                _downloadState = LftState.Available;
                CleanUp();

                // An error is emitted only when this downloader's token was not cancelled, that
                // is, when the OperationCanceledException came from elsewhere.
                if (!_tokenSource.IsCancellationRequested)
                {
                    _messageEmitter.Error().Emit(canceled, progressId);
                }
            }
            catch (Exception e)
            {
                _downloadState = LftState.Failed;
                downloadError = e;
                CleanUp();
            }
            finally
            {
                // Runs for every outcome so the lock on this container is not left held.
                Globals.SwitchAddin.DownloadLock.ReleaseLock(_reader.RootNode.NodeId.ToString());

                // CleanUp deletes the file after a failure or cancellation, so opening normally
                // happens only after a successful extraction.
                if (_open && File.Exists(_filePath))
                {
                    extractor.Open(_nodeId);
                }

                DownloadState = new AttachmentStateEventArgs(_nodeId, _downloadState, _filePath);
            }

            if (downloadError != null)
            {
                _messageEmitter.Error().Emit(downloadError, progressId);
                return Option.None<bool, Exception>(downloadError);
            }

            return Option.Some<bool, Exception>(true);
        }

        private Progress CreateProgress(ILftEmitterProvider dialogMessageCoordinator, Guid progressId, string fileSize)
        {
            return new Progress(
               done =>
                  {
                      // Blocks here while paused, which stalls the extraction itself and not just
                      // its messages.
                      PauseEvent.Wait();
                      if (_callCount++ > 500 && SendMessages)
                      {
                          // Environment.NewLine is passed in as a parameter, and the result is
                          // split on it. message[0] and message[1] are sent as two separate texts,
                          // so the formatted text must yield at least two non-empty lines.
                          string[] message = FileReaderCache.ObrabexFileReader.ReplaceWithParameters(
                               "WpfLftDownloadingSize",
                               Path.GetFileName(_filePath),
                               Environment.NewLine,
                               Utilities.SizeSuffix(done),
                               fileSize).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

                          dialogMessageCoordinator.Progress().Emit(message[0], message[1], progressId);

                          _callCount = 0;
                      }

                      // True tells the extractor to stop once Cancel or CleanUp has been called.
                      return _tokenSource.IsCancellationRequested;
                  });
        }

        /// <summary>
        /// Deletes the partly written file. Failures are ignored so that cleanup cannot replace the
        /// error being handled.
        /// </summary>
        private void CleanUp()
        {
            try
            {
                if (File.Exists(_filePath))
                {
                    File.Delete(_filePath);
                }
            }
            catch { }
        }

        public string FilePath => _filePath;

        /// <summary>
        /// Only signals the token; the running extraction sees it at its next progress callback.
        /// </summary>
        public void Cancel()
        {
            _tokenSource?.Cancel();
        }

        /// <summary>
        /// Cancels and releases the download lock at once, without waiting for DownloadFile, whose
        /// finally block releases the same lock again when it ends.
        /// </summary>
        void ILftDownloader.CleanUp()
        {
            _tokenSource?.Cancel();
            Globals.SwitchAddin.DownloadLock.ReleaseLock(_reader.RootNode.NodeId.ToString());
        }
    }
}
