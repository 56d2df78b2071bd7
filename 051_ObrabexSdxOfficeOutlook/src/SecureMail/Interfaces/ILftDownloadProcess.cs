/*
 * Contract for a run over a set of LFT downloaders. Pause, Resume, Cancel and StopMessages steer
 * the run, ActiveDownloader can be set, and Results, SendMessages and Cancelled expose its
 * outcome.
 */
using System.Collections.Generic;
using Obrabex.Sdx.Office.Outlook.Internal.Interfaces;
using Obrabex.ControlLibraries.SecureMail;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces
{
    internal interface ILftDownloadProcess
    {
        void Pause();
        void Resume();
        void Cancel();
        void StopMessages();

        ILftDownloader ActiveDownloader { get; set; }
        IEnumerable<ILftDownloader> LftDownloaders { get; }
        IEnumerable<AttachmentStateEventArgs> Results { get; }
        bool SendMessages { get; }
        bool Cancelled { get; }
    }
}
