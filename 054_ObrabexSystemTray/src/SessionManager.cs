using System;
using System.Linq;
using System.Windows.Forms;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.SystemTray
{
    /// <summary>The signed-in user of this tray: signs in against the server through 041 and keeps the user's connection and policies.</summary>
    internal static class SessionManager
    {
        private static readonly object Gate = new object();
        private static PolicyCache _policies;

        /// <summary>Raised after a sign-in (true) or sign-out (false).</summary>
        public static event Action<UserAccountInfo, bool> LoginChanged;

        public static UserAccountInfo Account { get; private set; }

        /// <summary>The connection to the Switch server for the signed-in user.</summary>
        public static ServiceConnection Connection { get; private set; }

        /// <summary>The user's session token, which the connection signs its calls with.</summary>
        public static Secret Token { get; private set; }

        public static bool HasSession { get { return Account != null; } }

        public static bool IsSignoutEnabled { get { return true; } }

        /// <summary>
        /// Gets a session token for the user name and password from the configured server (AuthServerProfile), then
        /// synchronises with it to get the account and the client policies. A refusal is thrown as 041 translates it.
        /// </summary>
        public static void SignIn(string userName, string password)
        {
            // Whoever was signed in is signed out first, so that a refused sign-in leaves the tray signed out.
            SignOut();
            string token;
            using (var secretPassword = Secret.FromString(password))
            using (var passwordConnection = new ServiceConnection(null, userName, secretPassword))
                token = passwordConnection.GetToken(new TokenRequest { TokenType = "Full" });

            var secret = Secret.FromString(token);
            Secret.Zeroize(token);
            var connection = new ServiceConnection(null, userName, secret);
            var policies = new PolicyCache();
            try
            {
                policies.Update(connection.Synchronize(policies.Version, policies.GetActiveIds()));
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            var account = policies.AccountInformation ?? new UserAccountInfo { UserPrincipalName = userName };
            lock (Gate)
            {
                Account = account;
                Connection = connection;
                Token = secret;
                _policies = policies;
            }
            OnLoginChanged(account, true);
        }

        /// <summary>The signed-in user's policy of the given type (040's policy type name), or null.</summary>
        public static EncodedPolicy GetPolicy(string policyType)
        {
            lock (Gate)
                return _policies == null ? null : _policies.Policies.Values.FirstOrDefault(p => p.PolicyType == policyType);
        }

        public static void SignOut()
        {
            UserAccountInfo account;
            lock (Gate)
            {
                account = Account;
                if (account == null)
                    return;
                Connection.Dispose();
                Account = null;
                Connection = null;
                Token = null;
                _policies = null;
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

    /// <summary>The sign-in form: user name and password; a refused sign-in shows the server's message.</summary>
    internal class LoginForm : Form
    {
        private readonly TextBox _user = new TextBox { Dock = DockStyle.Top, Name = "user" };
        private readonly TextBox _password = new TextBox { Dock = DockStyle.Top, Name = "password", UseSystemPasswordChar = true };
        private readonly Label _message = new Label { Dock = DockStyle.Top, Name = "message", AutoSize = false, Height = 40, ForeColor = System.Drawing.Color.DarkRed };

        public LoginForm(string userId)
        {
            Text = "Sign in to Obrabex Switch";
            Width = 340;
            Height = 190;
            StartPosition = FormStartPosition.CenterScreen;
            _user.Text = userId;
            var ok = new Button { Text = "Sign in", Dock = DockStyle.Bottom };
            ok.Click += (s, e) => SignIn();
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            Controls.Add(_message);
            Controls.Add(_password);
            Controls.Add(new Label { Text = "Password", Dock = DockStyle.Top });
            Controls.Add(_user);
            Controls.Add(new Label { Text = "User name", Dock = DockStyle.Top });
            Controls.Add(ok);
            Controls.Add(cancel);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        public string UserName { get { return _user.Text.Trim(); } }

        /// <summary>An empty user name does nothing; a refusal keeps the form open with the server's message.</summary>
        private void SignIn()
        {
            if (UserName.Length == 0)
                return;
            try
            {
                SessionManager.SignIn(UserName, _password.Text);
                DialogResult = DialogResult.OK;
            }
            catch (Exception ex)
            {
                _message.Text = ex.Message;
                _password.Text = "";
            }
        }
    }
}
