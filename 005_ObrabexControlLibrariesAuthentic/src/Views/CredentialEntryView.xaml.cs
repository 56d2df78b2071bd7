/*
 * A WPF dialog that hosts a CredentialEntryControl and ends with one of three results: a granted
 * token, a loaded logon type, or a back request. Callers create it through a static factory, then
 * chain Using* methods that set the control's collaborators and subscribe to its events. Each
 * event handler records its result in a property and closes the window. The ShowScreenAndReturn*
 * methods block in ShowDialog and then read the property that the handler set. Only events
 * subscribed through a Using* call can end the dialog with a result; pressing Escape closes it and
 * leaves the defaults in place.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.ControlLibraries.Authentication.Controls;
using Obrabex.ControlLibraries.Authentication.Events;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.ControlLibraries.Authentication.ViewsResults;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;

namespace Obrabex.ControlLibraries.Authentication.Views
{
    public partial class CredentialEntryView : IPersistentRefreshTokenProvider
    {
        /// <summary>
        /// Starts as an empty UserToken, so callers get a non-null value even when the dialog
        /// closes through Escape or back.
        /// </summary>
        public UserToken UserToken { get; private set; } = new UserToken();

        #region Constructors

        private CredentialEntryView(CredentialDisplayMode displayMode, IObrabexFileReader reader)
        {
            InitializeComponent();
            Title = reader["SignIntoProduct"];
            CredentialEntryControl.CredentialDisplayMode = displayMode;
            // The preview event lets the window see Escape before any child control handles the
            // key.
            PreviewKeyDown += CredentialEntryView_PreviewKeyDown;
        }

        private CredentialEntryView(CredentialDisplayMode displayMode, string username, IObrabexFileReader reader) : this(displayMode, reader)
        {
            // The argument is applied only when the control has no username after
            // InitializeComponent; an empty argument leaves the field blank.
            if (string.IsNullOrEmpty(this.CredentialEntryControl.Username))
            {
                this.CredentialEntryControl.Username = username;
            }
        }

        #endregion

        #region Properties

        public LogonType LogonType { get; private set; }
        public bool BackPressed { get; private set; }

        #endregion

        #region Public Interface

        public static CredentialEntryView CreateWithDisplayMode(CredentialDisplayMode displayMode, IObrabexFileReader reader)
        {
            return new CredentialEntryView(displayMode, reader);
        }

        public static CredentialEntryView CreateWithDisplayModeAndUsername(
            CredentialDisplayMode displayMode, IObrabexFileReader reader, string userName = "")
        {
            return new CredentialEntryView(displayMode, userName, reader);
        }

        public static CredentialEntryView CreateFromUsername(string username, IObrabexFileReader reader)
        {
            return new CredentialEntryView(CredentialDisplayMode.ConfiguredForPasswordEntry(), username, reader);
        }

        public static CredentialEntryView CreateForPasswordChange(string username, IObrabexFileReader reader)
        {
            return new CredentialEntryView(CredentialDisplayMode.ConfiguredForPasswordChange(), username, reader);
        }

        public CredentialEntryView UsingValidator(ICredentialValidation validator)
        {
            CredentialEntryControl.CredentialValidation = validator;
            // With this subscription, a successful validation produces the UserToken and closes
            // the window.
            CredentialEntryControl.TokenGranted += CredentialEntryControl_TokenGranted;

            return this;
        }

        public CredentialEntryView UsingChangePasswordValidator(IChangePasswordValidator validator)
        {
            CredentialEntryControl.ChangePasswordValidator = validator;
            // A completed password change also goes through GrantToken, so it returns a token as
            // well.
            CredentialEntryControl.PasswordChanged += CredentialEntryControl_PasswordChanged;

            return this;
        }

        public CredentialEntryView UsingConfigurator(IConfigurationResult configurator)
        {
            CredentialEntryControl.ConfigurationResult = configurator;
            // Loading the client mode ends the dialog with a LogonType instead of a token.
            CredentialEntryControl.ClientModeLoaded += CredentialEntryControl_ClientModeLoaded;

            return this;
        }

        public CredentialEntryView UsingBackPressedEvent()
        {
            CredentialEntryControl.BackPressed += CredentialEntryControl_BackPressed;

            return this;
        }

        public CredentialEntryView UpdateView(CredentialDisplayMode mode)
        {
            CredentialEntryControl.CredentialDisplayMode = mode;

            return this;
        }

        public CredentialEntryView UsingOwner(IntPtr windowHandle) 
        {
            // Setting Owner on the interop helper makes the given native window handle the owner
            // of this WPF window.
            var interopHelper = new WindowInteropHelper(this)
            {
                Owner = windowHandle,
            };

            return this;
        }

        private void GrantToken()
        {
            // The PersistentRefreshToken constructor also computes RenewAt; closing the window
            // makes the blocked ShowDialog return.
            var token = new PersistentRefreshToken(CredentialEntryControl.RefreshToken);
            UserToken = new UserToken(token);
            Close();
        }

        #endregion

        #region EventHandling

        private void CredentialEntryView_PreviewKeyDown(
            object sender,
            KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void CredentialEntryControl_PasswordChanged(object sender, RoutedEventArgs e)
        {
            GrantToken();
        }

        private void CredentialEntryControl_ClientModeLoaded(object sender, ClientConfigurationEventArgs args)
        {
            // Combines the loaded configuration with the username currently entered in the
            // control.
            LogonType = new LogonType(args.Configuration, CredentialEntryControl.Username);
            Close();
        }

        private void CredentialEntryControl_BackPressed(object sender, RoutedEventArgs e)
        {
            // ShowScreenAndReturnViewResult reads this flag after ShowDialog returns.
            BackPressed = true;
            Close();
        }

        private void CredentialEntryControl_TokenGranted(object sender, RoutedEventArgs e)
        {
            GrantToken();
        }
        #endregion

        #region Token Provider
        public UserToken ShowScreenAndReturnToken()
        {
            ShowDialog(); // will give all control back to original process - ShowDialog is blocking
            return UserToken;
        }
        #endregion

        public ViewResult ShowScreenAndReturnViewResult()
        {
            ShowDialog();

            // A back request carries the entered username; any other close, Escape included,
            // yields CompleteViewResult with the current UserToken.
            if (this.BackPressed == true)
            {
                return new BackViewResult(this.CredentialEntryControl.Username);
            }

            return new CompleteViewResult(this.UserToken);
        }

        #region Configurator
        public LogonType ShowScreenAndReturnLogonType()
        {
            ShowDialog();// ShowDialog is blocking
            // If no ClientModeLoaded event fired before the window closed, LogonType keeps its
            // default value.
            return LogonType;
        }

        #endregion
    }
}
