/*
 * Tracks a group of large-file-transfer downloaders, exposes their download states as results, and
 * lets callers cancel, pause, resume or silence them. Pause and Resume act only on
 * ActiveDownloader through its PauseEvent, so they do nothing while it is null.
 */
using System.Collections.Generic;
using Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using System.Linq;
using Obrabex.ControlLibraries.SecureMail;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.LargeFileTransfer
{
    internal sealed class LftDownloadProcess : ILftDownloadProcess
    {
        public ILftDownloader ActiveDownloader { get; set; }
        public IEnumerable<ILftDownloader> LftDownloaders { get; }
        public bool Cancelled { get; private set; }

        /// <summary>
        /// Evaluated lazily on each enumeration, so it reflects the downloaders' current states.
        /// </summary>
        public IEnumerable<AttachmentStateEventArgs> Results =>
            LftDownloaders.Select(x => x.DownloadState);

        public bool SendMessages { get; private set; } = true;

        public LftDownloadProcess(IEnumerable<ILftDownloader> downloaders)
        {
            LftDownloaders = downloaders ?? new List<ILftDownloader>();
        }

        public void Cancel()
        {
            foreach (ILftDownloader downloader in LftDownloaders)
            {
                downloader.Cancel();
            }

            Cancelled = true;
            // Resume sets the pause event, so a paused active downloader is not left waiting after
            // it has been cancelled.
            Resume();
        }

        public void Pause()
        {
            ActiveDownloader?.PauseEvent.Reset();
        }

        public void Resume()
        {
            ActiveDownloader?.PauseEvent.Set();
        }

        public void StopMessages()
        {
            SendMessages = false;

            foreach (ILftDownloader downloader in LftDownloaders)
            {
                downloader.SendMessages = false;
            }
        }
    }
}
