/*
 * Runs a configured job on a separate STA thread while a throbber dialog is shown over an owner
 * window, then reports the outcome. ConfigureAnalysis sets the job. Launch starts the worker and
 * shows the dialog through the UI dispatcher with the owner disabled. The worker's finally block
 * then closes the dialog and re-enables and reactivates the owner. Launch reads the result and
 * exception once DisplayDialog returns, so they reflect the job only if the dialog stays up until
 * the worker closes it.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Obrabex.ControlLibraries.UserDialogs;
using Obrabex.ControlLibraries.UserDialogs.Activities;
using Obrabex.ControlLibraries.UserDialogs.Factories;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using GalaSoft.MvvmLight.Threading;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem
{
    internal sealed class AnalysisLauncher : IAnalysisLauncher, ICanHideWindow
    {
        [DllImport("user32.dll")]
        private static extern bool EnableWindow(IntPtr hwnd, bool enable);

        [DllImport("user32.dll")]
        static extern IntPtr SetActiveWindow(IntPtr hWnd);
        
        /// <summary>
        /// Zero until the dialog is first shown, in which case CloseDialog and Hide skip the owner
        /// window calls.
        /// </summary>
        private IntPtr _parent = IntPtr.Zero;

        private readonly ThrobberDialog _analysisDialog;
        private Job _job;

        private readonly ITaskHardDelete _deletionCallback;

        /// <summary>Called after each Launch with the job's error (null on success) and the deletion callback.</summary>
        public Action<Exception, ITaskHardDelete> Completed { get; set; }

        public AnalysisLauncher(IControlService controlService)
        {
            _analysisDialog = new ThrobberDialog(controlService);
        }

        public AnalysisLauncher(IControlService controlService, ITaskHardDelete deletionCallback) : this(controlService)
        {
            _deletionCallback = deletionCallback;
        }

        private void DisplayDialog(IntPtr parent)
        {
            DispatcherHelper.UIDispatcher.Invoke(() =>
            {
                // An already visible dialog is left alone, so a second call neither disables the
                // owner again nor replaces _parent.
                if (!_analysisDialog.IsVisible)
                {
                    _parent = parent;

                    EnableWindow(_parent, false);

                    _analysisDialog.ShowDialog(_parent);
                }
            });
        }

        public object Launch(IntPtr ownerWindow)
        {
            Exception creationError = null;
            object result = null;

            var workerThread = new Thread(o =>
            {
                try
                {
                    result = _job?.Invoke();
                }
                catch (Exception ex)
                {
                    creationError = ex;
                }
                finally
                {
                    // Runs even when the job throws, so a failing job still closes the dialog and
                    // re-enables the owner.
                    CloseDialog();
                }
            }) {Name = "AnalysisLauncherThread"};

            workerThread.SetApartmentState(ApartmentState.STA);
            workerThread.Start();

            DisplayDialog(ownerWindow);
            // Runs on the calling thread; creationError is null when the job succeeded or no job
            // was set.
            Completed?.Invoke(creationError, _deletionCallback);

            return result;
        }

        private void CloseDialog()
        {
            try
            {
                DispatcherHelper.UIDispatcher.Invoke(() =>
                {
                    if (_parent != IntPtr.Zero)
                    {
                        EnableWindow(_parent, true);

                        SetActiveWindow(_parent);
                    }

                    _analysisDialog.Close();
                });
            }
            catch (Exception ex)
            {
                // Failures are logged rather than rethrown because this runs inside the worker's
                // finally block.
                ExceptionLogger.Log(AddinEventIds.AnalysisDialogClosedFailed, ex);
            }
        }

        public void ConfigureAnalysis(Job job)
        {
            _job = job;
        }

        public delegate object Job();

        /// <summary>
        /// Reactivates the owner and hides the dialog but, unlike CloseDialog, does not re-enable
        /// the owner.
        /// </summary>
        public void Hide()
        {
            if (_parent != IntPtr.Zero)
            {
                SetActiveWindow(_parent);
            }

            _analysisDialog?.Hide();
        }
    }
}
