using System.ComponentModel;
using Obrabex.Sdx.Common;

namespace Obrabex.SystemTray
{
    /// <summary>Opens packages with the tray's server connection; a sign-in it needs is asked for on the tray's UI thread.</summary>
    internal class TrayContainerOpener : ContainerOpener
    {
        public TrayContainerOpener(AsyncOperation uiThread)
            : base(new TrayClientServices())
        {
            UserSignIn += (s, e) => e.Completed = ComUiHelper.SignInUser(null, null, false);
        }
    }
}
