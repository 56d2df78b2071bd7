/*
 * Opens the file transfer monitor window on its own STA thread, with its own dispatcher loop,
 * parented to the active Outlook explorer. A static flag keeps a second window from opening while
 * one is running. The flag is set after the thread starts and is cleared when the dispatcher loop
 * ends after the window closes.
 */
using Obrabex.ControlLibraries.FileTransferMonitor;
using Obrabex.ControlLibraries.FileTransferMonitor.Views;
using Obrabex.Libraries.SessionManagement;
using System.Threading;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.LargeFileTransfer
{
    internal sealed class FileTransferModal
    {
        private static bool _fileTransferWindowStarted;

        public void ShowTransferWindow(IEsiSession session)
        {
            if (_fileTransferWindowStarted)
            {
                return;
            }

            Thread newWindowsThread = new Thread(() =>
            {
                var window = new TaskInformationHost(new TaskStateNotifier(new TaskInformationProvider(session)),
                    new TaskActionProvider(new TaskActionManager(session)),
                    new Internal.OutlookWin32Window(Globals.SwitchAddin.Application.ActiveExplorer()).Handle);
                
                window.Show();
                window.Closed += (sender, e) =>
                {
                    window.Dispatcher.InvokeShutdown();
                };

                // Blocks this thread until InvokeShutdown, called from the Closed handler, stops
                // the loop.
                System.Windows.Threading.Dispatcher.Run();

                _fileTransferWindowStarted = false;
            })
            {
                Name = "FileTransferModalThread"
            };

            newWindowsThread.SetApartmentState(ApartmentState.STA);
            newWindowsThread.Start();

            _fileTransferWindowStarted = true;
        }
    }
}
