/*
 * Starts a process for the current authentication server's account-registration URL and, if that
 * fails, traces the exception and warns the user with text from the registered resource reader.
 */
using System.Diagnostics;
using System.Windows.Forms;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.Sdx.ClientServer.CSLib;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal static class SignInDialogActions
    {
        // The legacy code reads the text resources through this static name; it is the registered reader.
        private static Obrabex.ControlLibraries.DynamicTextControl.Contract.IObrabexFileReader ObrabexFileReader => CommonServiceLocator.ServiceLocator.Current.GetInstance<Obrabex.ControlLibraries.DynamicTextControl.Contract.IObrabexFileReader>();

        public static void OpenRegister()
        {
            // The URL is the server's AuthenticationServerUI base joined to a fixed relative
            // registration path with a slash.
            OpenUrl($"{AuthServerProfile.Current.AuthenticationServerUI}/{"registration/accountcreate.aspx"}");
        }

        private static void OpenUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (System.Exception ex)
            {
                // Failures are traced and shown, never rethrown, so OpenRegister returns normally
                // either way.
                Trace.WriteLine("Failed to open url");
                Trace.WriteLine(ex.ToString());
                MessageBox.Show(
                    ObrabexFileReader.ReplaceWithParameters("ErrorOpenLinkMessage2", url, ex.Message),
                    ObrabexFileReader["ErrorOpenLinkTitle"],
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }
    }
}
