/*
 * Runs dialogs and extraction work on the tray application's UI context for callers on other
 * threads. Each method posts a callback through the shared AsyncOperation and blocks on a
 * ManualResetEvent until the callback signals. Any exception the callback caught is then rethrown,
 * so results and failures both surface on the calling thread. The methods therefore return only
 * after the posted callback has been able to run. Invoke is the general form of this pattern and
 * is used by SignInUser.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.ControlsLibrary.TaskDialog;
using Obrabex.Sdx.DemLibrary;
using Obrabex.Sdx.Project;
using Obrabex.Sdx.Project.Container;
using System.Windows.Forms;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Controls;
using Obrabex.Sdx.Controls.SharedUI;
using Obrabex.SystemTray.Com;
using Obrabex.Sdx.Common;

namespace Obrabex.SystemTray
{
    static internal class ComUiHelper
    {
        public static DialogResult ShowDemWizard(SDXProject project, DEMApplication demApp, IActiveDemResolver resolver, bool showDemSelectionOnly, IWin32Window parent)
        {
            var evt = new ManualResetEvent(false);
            Exception error = null;
            DialogResult res = DialogResult.Cancel;

            var async = SdxTrayApplicationContext.Current.AsyncOperation;
            async.Post(
                o =>
                    {
                        try
                        {
                            DemWizard wiz = new DemWizard(project, demApp, resolver)
                                                {
                                                    StartPosition = FormStartPosition.CenterScreen,
                                                    ShowDemSelectionOnly = showDemSelectionOnly
                                                };
                            res = wiz.ShowDialog(parent);
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                        finally
                        {
                            evt.Set();
                        }
                    },
                null);

            // res and error are written on the UI context and read here only after evt is set.
            // That happens in finally, whether or not the dialog threw.
            evt.WaitOne();
            if (error != null) throw error;

            return res;
        }

        public static void ExtractContainer(IContainerReader reader, string destFolder, IWin32Window parent)
        {
            // Here the posted callback only starts a SwitchProgressWorker. The extraction itself
            // runs in the worker's DoWork handler.
            var evt = new ManualResetEvent(false);
            Exception error = null;
            var async = SdxTrayApplicationContext.Current.AsyncOperation;
            async.Post(
                o =>
                    {
                        using (var worker = new SwitchProgressWorker())
                        {
                            evt.Reset();
                            worker.DoWork += (o1, a1) =>
                                {
                                    var workDone = new ManualResetEvent(false);
                                    try
                                    {
                                        // Errors from creating the folder or from extracting are
                                        // stored in error and rethrown by the waiting caller.
                                        if (!Directory.Exists(destFolder)) Directory.CreateDirectory(destFolder);

                                        // workDone is set only in finally, so this wait always times
                                        // out after one second before the progress form is shown.
                                        if (workDone.WaitOne(1000, false) == false)
                                        {
                                            worker.ShowProgressForm();
                                            worker.UpdateProgressText("Extracting files");
                                        }

                                        var extractor = new SDXExtractor {Files = reader.Files};
                                        // Starting from the root node extracts the whole container
                                        // tree into destFolder.
                                        extractor.ExtractNodes(
                                            new INode[] {reader.Files.RootNode},
                                            destFolder,
                                            null);
                                    }
                                    catch (Exception ex)
                                    {
                                        error = ex;
                                    }
                                    finally
                                    {
                                        workDone.Set();
                                    }
                                };
                            // The wait ends on the worker's Completed event rather than at the end
                            // of DoWork.
                            worker.Completed += (o2, a2) => evt.Set();
                            // The posted state, which is the reader, is handed to the worker along
                            // with the parent window.
                            worker.RunWorkerAsync(parent, o);
                        }
                    },
                reader);
            evt.WaitOne();
            if (error != null) throw error;
        }

        public static TrayContainerOpener GetContainerOpener()
        {
            var async = SdxTrayApplicationContext.Current.AsyncOperation;
            // The opener receives the same AsyncOperation, so it can post to the same context as
            // these helpers.
            return new TrayContainerOpener(async);
        }

        public static PackageRestrictions GetRestrictions(string previous, IWin32Window parent, ClassificationPolicy classificationPolicy)
        {
            PackageRestrictions restrictions;
            var evt = new ManualResetEvent(false);
            Exception error = null;
            var async = SdxTrayApplicationContext.Current.AsyncOperation;
            // Without readable previous restrictions the dialog starts empty.
            if (!PackageRestrictions.TryParse(previous, out restrictions))
                restrictions = new PackageRestrictions();
            
            async.Post(
                o =>
                    {
                        try
                        {
                            var nullRestrictionsProvider = new NullRestrictionsProvider();
                            using (Sdx.ControlsLibrary.PackageRestrictions restrict = new Sdx.ControlsLibrary.PackageRestrictions(restrictions.NotBefore,
                                    restrictions.NotAfter, nullRestrictionsProvider))
                            {
                                restrict.StartPosition = FormStartPosition.CenterScreen;
                                restrict.ShowInTaskbar = true;
                                // Only OK copies the dialog's dates and additional restrictions
                                // back. Any other result returns the previous restrictions as
                                // parsed, or empty ones.
                                if (restrict.ShowDialog(parent) == DialogResult.OK)
                                {
                                    restrictions.NotBefore = restrict.NotBefore;
                                    restrictions.NotAfter = restrict.NotAfter;
                                    restrictions.Restrictions =
                                        CommonToolBox.AdditionalRestrictionsToRestrictionList(
                                            restrict.AdditionalRestriction);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                        finally
                        {
                            evt.Set();
                        }
                    }, null);

            evt.WaitOne();

            if (error != null) throw error;

            return restrictions;
        }

        /// <summary>
        /// Sign in the current user or request them to sign in via a Task dialog.
        /// </summary>
        /// <param name="anonymousSend">If True then the Task Dialog offers to disable Switch for this message</param>
        public static bool SignInUser(string userId, IWin32Window parent, bool anonymousSend)
        {
            // An existing session needs no dialog and always succeeds.
            if (SessionManager.HasSession)
                return true;

            const int signInNowButtonId = 101;
            const int signInLaterButtonId = 102;

            var response = System.Windows.Forms.DialogResult.Cancel;
            var result = false;
            var title = "Login Required";
            var instruction = "You must sign in to Obrabex Switch before you can continue";
            var signInNow = "Sign in now";
            var signInLater = "Sign in to Switch later";
            var disableMessage = "Disable Switch for this message";

            Invoke(
                o =>
                    {
                        var dialog = new SdxTaskDialog(TaskDialogIcon.Information, title, instruction);

                        dialog.Buttons.Add(new TaskDialogButton(signInNowButtonId, signInNow));
                        // The second button keeps the same id; only its text depends on
                        // anonymousSend.
                        dialog.Buttons.Add(new TaskDialogButton(signInLaterButtonId, anonymousSend ? disableMessage : signInLater));

                        dialog.FormStartPosition = FormStartPosition.CenterScreen;
                        dialog.UseCommmandLinks = true;
                        dialog.ShowInTaskbar = true;
                        response = dialog.ShowDialog(parent);
                    }, null);
            // The dialog result is compared as a numeric button id, so only the sign-in-now button
            // leads to a login. The other button, or closing the dialog, returns false.
            if ((int)response == signInNowButtonId)
            {
                ForceLogin(userId, parent);
                // Success is judged by whether a session exists after the login attempt, not by
                // the result of the login window.
                result = SessionManager.HasSession;
            }
            return result;
        }

		private static void ForceLogin(string userId, IWin32Window parent)
		{
            // When sign-out is not enabled, no login window is shown, and SignInUser reports
            // whatever HasSession is at that point.
            if (SessionManager.IsSignoutEnabled)
            {
                SessionManager.SignOut();
                SdxTrayApplicationContext.Current.ShowLoginModal(userId, parent);
            }
		}

        private static void Invoke(Action<object> action, object argument)
        {
            var evt = new ManualResetEvent(false);

            Exception error = null;
            SdxTrayApplicationContext.Current.AsyncOperation.Post(
                o =>
                    {
                        try
                        {
                            evt.Reset();
                            action(argument);
                        }
                        catch (Exception ex)
                        {
                            // Errors are traced on the UI side before being handed back to the
                            // caller, which rethrows them after the wait.
                            Trace.WriteLine("[ComUiInvoker] Error");
                            Trace.WriteLine(ex.ToString());
                            error = ex;
                        }
                        finally
                        {
                            evt.Set();
                        }
                    }, null);
            evt.WaitOne();
            if (error != null)
                throw error;
        }
    }
}
