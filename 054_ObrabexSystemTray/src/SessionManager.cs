using System;
using System.Windows.Forms;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.SystemTray
{
    /// <summary>Stand-in for the sign-in services (not rebuilt): holds the signed-in user of this tray.</summary>
    internal static class SessionManager
    {
        private static readonly object Gate = new object();

        /// <summary>Raised after a sign-in (true) or sign-out (false).</summary>
        public static event Action<UserAccountInfo, bool> LoginChanged;

        public static UserAccountInfo Account { get; private set; }

        /// <summary>The connection to the Switch server for the signed-in user.</summary>
        public static ServiceConnection Connection { get; private set; }

        public static bool HasSession { get { return Account != null; } }

        public static bool IsSignoutEnabled { get { return true; } }

        public static void SignIn(string userName)
        {
            var account = new UserAccountInfo { UserPrincipalName = userName, DisplayName = userName, EmailAddress = userName };
            lock (Gate)
            {
                Account = account;
                Connection = new ServiceConnection();
            }
            OnLoginChanged(account, true);
        }

        public static void SignOut()
        {
            UserAccountInfo account;
            lock (Gate)
            {
                account = Account;
                if (account == null)
                    return;
                Account = null;
                Connection.Dispose();
                Connection = null;
            }
            OnLoginChanged(account, false);
        }

        private static void OnLoginChanged(UserAccountInfo account, bool signedIn)
        {
            var handler = LoginChanged;
            if (handler != null)
                handler(account, signedIn);
        }
    }

    /// <summary>Stand-in sign-in form: asks for the user name only.</summary>
    internal class LoginForm : Form
    {
        private readonly TextBox _user = new TextBox { Dock = DockStyle.Top };

        public LoginForm(string userId)
        {
            Text = "Sign in to Obrabex Switch";
            Width = 320;
            Height = 130;
            StartPosition = FormStartPosition.CenterScreen;
            _user.Text = userId;
            var ok = new Button { Text = "Sign in", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(_user);
            Controls.Add(ok);
            AcceptButton = ok;
        }

        public string UserName { get { return _user.Text.Trim(); } }
    }
}
