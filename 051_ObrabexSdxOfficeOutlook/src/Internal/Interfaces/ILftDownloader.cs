/*
 * Downloads one file under a progress id, returning either a success flag or the exception, and
 * lets callers cancel, clean up, pause through the shared event, and read the path and state.
 */
using Obrabex.ControlLibraries.SecureMail;
using Optional;
using System;
using System.Threading;

namespace Obrabex.Sdx.Office.Outlook.Internal.Interfaces
{
    internal interface ILftDownloader
    {
        Option<bool, Exception> DownloadFile(Guid progressId);
        void Cancel();
        void CleanUp();

        string FilePath { get; }
        AttachmentStateEventArgs DownloadState { get; }
        ManualResetEventSlim PauseEvent { get; set; }
        bool SendMessages { get; set; }
    }
}
