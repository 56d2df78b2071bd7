using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Obrabex.SystemTray
{
    /// <summary>The tray program: its notify icon, the UI thread other threads post to, and the IPC objects clients call.</summary>
    internal class SdxTrayApplicationContext : ApplicationContext
    {
        private readonly NotifyIcon _icon;
        private readonly TrayServer _server = new TrayServer();

        /// <summary>Must be created on the UI thread, which then runs Application.Run with it.</summary>
        public SdxTrayApplicationContext()
        {
            if (!(SynchronizationContext.Current is WindowsFormsSynchronizationContext))
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            AsyncOperation = AsyncOperationManager.CreateOperation(null);
            Current = this;

            _icon = new NotifyIcon
            {
                Icon = SystemIcons.Application,
                Text = "Obrabex Switch",
                ContextMenu = new ContextMenu(new[]
                {
                    new MenuItem("Sign in", (s, e) => ShowLoginModal(null, null)),
                    new MenuItem("Sign out", (s, e) => SessionManager.SignOut()),
                    new MenuItem("Exit", (s, e) => ExitThread())
                }),
                Visible = true
            };
            _server.Start();
        }

        public static SdxTrayApplicationContext Current { get; private set; }

        /// <summary>Posts work to the tray's UI thread.</summary>
        public AsyncOperation AsyncOperation { get; private set; }

        /// <summary>Shows the sign-in form on the UI thread and returns when it closes (signed in or cancelled); any thread may call it.</summary>
        public void ShowLoginModal(string userId, IWin32Window parent)
        {
            AsyncOperation.SynchronizationContext.Send(
                o =>
                {
                    using (var form = new LoginForm(userId))
                        form.ShowDialog(parent);
                },
                null);
        }

        protected override void ExitThreadCore()
        {
            _server.Stop();
            _icon.Visible = false;
            _icon.Dispose();
            AsyncOperation.OperationCompleted();
            base.ExitThreadCore();
        }
    }
}
