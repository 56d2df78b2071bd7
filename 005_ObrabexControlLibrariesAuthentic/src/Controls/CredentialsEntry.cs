/*
 * Runs a templated WPF sign-in control that moves the user through username entry, password entry,
 * password change and a loading state. Each stage is a separate style looked up by resource key.
 * Changing CredentialDisplayMode through its CLR setter swaps the Style and reapplies the
 * template, which fetches the named PART_ elements again and re-attaches handlers to them. Clicks
 * either raise routed events for the host, ask ConfigurationResult for client configuration, or
 * pass credentials to CredentialValidation or ChangePasswordValidator, which report back through
 * the ICredentialResult and IChangePasswordResults methods. A remembered username is kept in a
 * small file under the roaming application data folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.ControlLibraries.Authentication.Events;
using Obrabex.ControlLibraries.Authentication.Models;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib;

namespace Obrabex.ControlLibraries.Authentication.Controls
{
    // These are the part names the template may supply. Every lookup below uses "as" and then a
    // null check or null-conditional call, so a style that leaves a part out simply leaves that
    // feature unwired instead of throwing.
    [TemplatePart(Name = "PART_SmallUsernameText",
          Type = typeof(System.Windows.Controls.TextBlock))]
    
    [TemplatePart(Name = "PART_HeaderText",
          Type = typeof(System.Windows.Controls.TextBlock))]

    [TemplatePart(Name = "PART_UsernameInput",
          Type = typeof(System.Windows.Controls.TextBox))]
    
    [TemplatePart(Name = "PART_PasswordInput",
          Type = typeof(System.Windows.Controls.PasswordBox))]
    
    [TemplatePart(Name = "PART_ErrorText",
          Type = typeof(System.Windows.Controls.TextBlock))]

    [TemplatePart(Name = "PART_UiLinkText",
          Type = typeof(System.Windows.Controls.Button))]

    [TemplatePart(Name = "PART_BackButton",
          Type = typeof(System.Windows.Controls.Button))]

    [TemplatePart(Name = "PART_UiButtonSignNext",
          Type = typeof(System.Windows.Controls.Button))]

    [TemplatePart(Name = "PART_UiButtonButtonPasswordLogin",
          Type = typeof(System.Windows.Controls.Button))]

    [TemplatePart(Name = "PART_CreateAccount",
          Type = typeof(System.Windows.Controls.TextBlock))]

    [TemplatePart(Name = "PART_Privacy",
          Type = typeof(System.Windows.Controls.TextBlock))]

    [TemplatePart(Name = "PART_About",
          Type = typeof(System.Windows.Controls.TextBlock))]

    [TemplatePart(Name = "PART_Help",
          Type = typeof(System.Windows.Controls.TextBlock))]

    [TemplatePart(Name = "PART_Login",
          Type = typeof(System.Windows.Controls.TextBlock))]

    [TemplatePart(Name = "PART_ForgotPassword",
          Type = typeof(System.Windows.Controls.TextBlock))]
    
    [TemplatePart(Name = "PART_ExpiredPassword",
          Type = typeof(System.Windows.Controls.TextBlock))]

    [TemplatePart(Name = "PART_PasswordTip",
          Type = typeof(System.Windows.Controls.TextBlock))]
    
    [TemplatePart(Name = "PART_OldPasswordInput",
          Type = typeof(System.Windows.Controls.PasswordBox))]

    [TemplatePart(Name = "PART_ConfirmPasswordInput",
          Type = typeof(System.Windows.Controls.PasswordBox))]

    [TemplatePart(Name = "PART_ConfirmPasswordNotMatching",
          Type = typeof(System.Windows.Controls.TextBlock))]
    
    [TemplatePart(Name = "PART_RememberMe",
          Type = typeof(System.Windows.Controls.CheckBox))]

    public class CredentialsEntry : Control, ICredentialResult, IChangePasswordResults
    {
        /// <summary>
        /// Handler signature for the ClientModeLoaded routed event, whose arguments carry the
        /// client SSO configuration returned for the entered username.
        /// </summary>
        public delegate void ClientModeHandler(object sender, ClientConfigurationEventArgs args);
        /// <summary>
        /// Handler signature for the ValidationFailed routed event, whose arguments carry the error
        /// text that was shown to the user.
        /// </summary>
        public delegate void ValidationFailedHandler(object sender, ValidationFailedEventArgs args);
        public static readonly DependencyProperty NewSecurePasswordProperty;
        public static readonly DependencyProperty HasValueProperty;
        public static readonly DependencyProperty PasswordsMatchProperty;
        public static readonly DependencyProperty PasswordsMatchValuesEnteredProperty;
        public static readonly DependencyProperty ErrorMessageProperty;
        public static readonly DependencyProperty HasErrorProperty;
        public static readonly DependencyProperty UsernameProperty;
        public static readonly DependencyProperty SecurePasswordProperty;
        public static readonly DependencyProperty CredentialDisplayModeProperty;
        public static readonly DependencyProperty IsRememberedProperty;
        public static readonly RoutedEvent PasswordChangedEvent;
        public static readonly RoutedEvent TokenGrantedEvent;
        public static readonly RoutedEvent ClientModeLoadedEvent;
        public static readonly RoutedEvent BackPressedEvent;
        public static readonly RoutedEvent PrivacyLinkEvent;
        public static readonly RoutedEvent AboutLinkEvent;
        public static readonly RoutedEvent HelpLinkEvent;
        /// <summary>
        /// The routed event fields below that are private are still reachable by hosts through the
        /// public CLR event accessors in the Event Handling region.
        /// </summary>
        private static readonly RoutedEvent CreateAccountEvent;
        private static readonly RoutedEvent ResetPasswordEvent;
        public static readonly RoutedEvent BackEvent;
        private static readonly RoutedEvent UsernameNextScreenEvent;
        public static readonly RoutedEvent LoginEvent;
        private static readonly RoutedEvent ValidationFailedEvent;
        /// <summary>
        /// Registers every dependency property and routed event once per type, before any instance
        /// exists.
        /// </summary>
        static CredentialsEntry()
        {
            NewSecurePasswordProperty = DependencyProperty.Register("NewSecurePassword",
                                                            typeof(SecureString),
                                                            typeof(CredentialsEntry),
                                                            new FrameworkPropertyMetadata
                                                            {
                                                                BindsTwoWayByDefault = true,
                                                                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                            });
            HasValueProperty = DependencyProperty.Register("HasValue",
                                                            typeof(bool),
                                                            typeof(CredentialsEntry),
                                                            new PropertyMetadata(false));

            PasswordsMatchProperty = DependencyProperty.Register("PasswordsMatch",
                                                            typeof(bool),
                                                            typeof(CredentialsEntry),
                                                            new PropertyMetadata(false));

            PasswordsMatchValuesEnteredProperty = DependencyProperty.Register("PasswordsMatchValuesEntered",
                                                            typeof(bool),
                                                            typeof(CredentialsEntry),
                                                            new PropertyMetadata(false));



            ErrorMessageProperty = DependencyProperty.Register("ErrorMessage",
                                                            typeof(string),
                                                            typeof(CredentialsEntry),
                                                            new FrameworkPropertyMetadata(null, 
                                                                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

            HasErrorProperty = DependencyProperty.Register("HasError",
                typeof(bool),
                typeof(CredentialsEntry),
                new FrameworkPropertyMetadata(false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
                                                            
            UsernameProperty = DependencyProperty.Register("Username",
                                                            typeof(string),
                                                            typeof(CredentialsEntry),
                                                            new FrameworkPropertyMetadata
                                                            {
                                                                BindsTwoWayByDefault = true,
                                                                DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                            });

            SecurePasswordProperty = DependencyProperty.Register("SecurePassword",
                                                                typeof(SecureString),
                                                                typeof(CredentialsEntry),
                                                                new FrameworkPropertyMetadata
                                                                {
                                                                    BindsTwoWayByDefault = true,
                                                                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                                                                });

            // The default CredentialDisplayMode is a single instance created once here, and every
            // control that never sets the property shares it, so it starts on username entry.
            CredentialDisplayModeProperty = DependencyProperty.Register("CredentialDisplayMode",
                                                                typeof(CredentialDisplayMode),
                                                                typeof(CredentialsEntry),
                                                                new FrameworkPropertyMetadata
                                                                {
                                                                    BindsTwoWayByDefault = true,
                                                                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                                                    DefaultValue = CredentialDisplayMode.ConfiguredForUsernameEntry()
                                                                });
            IsRememberedProperty = DependencyProperty.Register("IsRemembered",
                typeof(bool),
                typeof(CredentialsEntry),
                new FrameworkPropertyMetadata(false)
                {
                    BindsTwoWayByDefault = true,
                    DefaultUpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
                });

            // Direct events reach only handlers attached to this control itself, while the Bubble
            // events registered below also travel up to ancestor elements.
            PasswordChangedEvent = EventManager.RegisterRoutedEvent("PasswordChanged", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(CredentialsEntry));
            TokenGrantedEvent = EventManager.RegisterRoutedEvent("TokenGranted", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(CredentialsEntry));
            ClientModeLoadedEvent = EventManager.RegisterRoutedEvent("ClientModeLoaded", RoutingStrategy.Direct, typeof(ClientModeHandler), typeof(CredentialsEntry));
            BackPressedEvent = EventManager.RegisterRoutedEvent("BackPressed", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(CredentialsEntry));
            PrivacyLinkEvent = EventManager.RegisterRoutedEvent("PrivacyLink", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CredentialsEntry));
            AboutLinkEvent = EventManager.RegisterRoutedEvent("AboutLink", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CredentialsEntry));
            HelpLinkEvent = EventManager.RegisterRoutedEvent("HelpLink", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CredentialsEntry));
            CreateAccountEvent = EventManager.RegisterRoutedEvent("CreateAccount", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CredentialsEntry));
            ResetPasswordEvent = EventManager.RegisterRoutedEvent("ResetPassword", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CredentialsEntry));
            BackEvent = EventManager.RegisterRoutedEvent("Back", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CredentialsEntry));
            UsernameNextScreenEvent = EventManager.RegisterRoutedEvent("UsernameNextScreen", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CredentialsEntry));
            LoginEvent = EventManager.RegisterRoutedEvent("Login", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CredentialsEntry));
            ValidationFailedEvent = EventManager.RegisterRoutedEvent("ValidationFailed", RoutingStrategy.Bubble, typeof(ValidationFailedHandler), typeof(CredentialsEntry));

            // Makes the control pick up the theme style keyed by its own type until
            // ChangeAppearance assigns a stage-specific Style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CredentialsEntry),
                new FrameworkPropertyMetadata(typeof(CredentialsEntry)));
        }

        #region Public Properties

        public bool PasswordsMatchValuesEntered
        {
            get => (bool)GetValue(PasswordsMatchValuesEnteredProperty);
            set => SetValue(PasswordsMatchValuesEnteredProperty, value);
        }

        public string Username
        {
            get => (string) GetValue(UsernameProperty);
            set => SetValue(UsernameProperty, value);
        }

        public bool IsRemembered
        {
            get => (bool)GetValue(IsRememberedProperty);
            set => SetValue(IsRememberedProperty, value);
        }

        public ICredentialValidation CredentialValidation { get; set; }
        public IChangePasswordValidator ChangePasswordValidator { get; set; }
        public IConfigurationResult ConfigurationResult { get; set; }

        private TextBox UsernameText { get; set; }
        private SecureString OldSecurePassword { get; set; }
        private PasswordBox PasswordBoxText { get; set; }
        private PasswordBox OldPasswordBoxText { get; set; }
        public PasswordBox ConfirmPasswordText { get; set; }
        public TextBlock ExpiredPasswordText { get; set; }
        public TextBlock ExpiredPasswordTipText { get; set; }
        public TextBlock PasswordNotMatchingText { get; set; }
        public PasswordBox ConfirmPasswordBoxText { get; set; }
        /// <summary>
        /// Bound two-way by default, so a failure message set here flows back to the host's view
        /// model, and BackScreen_Action clears it to an empty string.
        /// </summary>
        public string ErrorMessage { get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }
        public SecureString SecurePassword { 
            get => (SecureString)GetValue(SecurePasswordProperty);
            set => SetValue(SecurePasswordProperty, value);
        }
        /// <summary>
        /// The getter does not read the stored value. It recomputes through PasswordsAreValid,
        /// which also updates PasswordsMatchValuesEntered. The setter only stores a value for
        /// bindings.
        /// </summary>
        public bool PasswordsMatch {
            get => PasswordsAreValid();
            set => SetValue(PasswordsMatchProperty, value);
        }

        public bool HasValue {
            get => (bool)GetValue(HasValueProperty);
            set => SetValue(HasValueProperty, value);

        }

        /// <summary>
        /// Set by the success callbacks before the matching event is raised, so TokenGranted and
        /// PasswordChanged handlers can read the new token.
        /// </summary>
        public Secret RefreshToken { get; private set; }


        /// <summary>
        /// Bindings and styles write the dependency property directly and skip this setter, so only
        /// assignments made in code through this property switch the visible screen.
        /// </summary>
        public CredentialDisplayMode CredentialDisplayMode
        {
            get => (CredentialDisplayMode)GetValue(CredentialDisplayModeProperty);
            set
            {
                SetValue(CredentialDisplayModeProperty, value);

                // The first true flag wins, in this order. Auto and global catalog modes reuse the
                // username screen. A mode with none of these flags set keeps the current style.
                if (value.IsUserMode)
                    ShowUsernameEntryScreen();
                else if (value.IsPasswordMode)
                    ShowPasswordEntryScreen();
                else if (value.IsPasswordChangeMode)
                    ShowPasswordChangeScreen();
                else if (value.LoadingMode)
                    ShowLoadingScreen();
                else if (value.IsAutoMode)
                    ShowUsernameEntryScreen();
                else if (value.IsGlobalCatalogMode)
                    ShowUsernameEntryScreen();
            }
        }

        public CheckBox RememberMeCheckBox { get; set; }

        #endregion

        #region IChangePasswordResults Members

        /// <summary>
        /// Called by ChangePasswordValidator after NextScreen_Action submits a change. It stores
        /// the token first so PasswordChanged handlers see it.
        /// </summary>
        void IChangePasswordResults.PasswordChangeSuccess(SuccessModel success)
        {
            RefreshToken = success.RefreshToken;
            RaisePasswordChangedEvent();
        }

        /// <summary>
        /// Shows the failure reason in the expired-password text block when the template supplies
        /// one. Otherwise the reason is not displayed.
        /// </summary>
        void IChangePasswordResults.PasswordChangeFailure(FailureModel failure)
        {
            if (ExpiredPasswordText != null) ExpiredPasswordText.Text = failure.Reason;
        }


        #endregion

        #region ICredentialResult Members

        /// <summary>
        /// Called from the Task.Run worker started in Login_Action. BeginInvoke moves the property
        /// write and event raise onto the control's dispatcher thread.
        /// </summary>
        void ICredentialResult.ValidationSuccess(SuccessModel successResult)
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                RefreshToken = successResult.RefreshToken;
                RaiseTokenGrantedEvent();
            }));
        }

        /// <summary>
        /// Also arrives off the UI thread. On the dispatcher it sets the message, returns to
        /// password entry so the user can retry, and raises ValidationFailed with that message.
        /// </summary>
        void ICredentialResult.ValidationFailure(FailureModel failResult)
        {
            Dispatcher.BeginInvoke((Action) (() =>
            {
                ErrorMessage = failResult.Reason;
                ShowPasswordEntryScreen();
                RaiseValidationFailedEvent(ErrorMessage);
            }));
        }

        #endregion

        #region Event Handling

        //Custom Event 
        public event ValidationFailedHandler ValidationFailedEventHandler
        {
            // Hosts subscribe through a CLR event while the underlying routed event still bubbles.
            // The accessors below follow the same pattern.
            add => AddHandler(ValidationFailedEvent, value);
            remove => RemoveHandler(ValidationFailedEvent, value);
        }

        public event RoutedEventHandler ResetPasswordEventHandler
        {
            add => AddHandler(ResetPasswordEvent, value);
            remove => RemoveHandler(ResetPasswordEvent, value);
        }

        public event RoutedEventHandler CreateAccountEventHandler
        {
            add => AddHandler(CreateAccountEvent, value);
            remove => RemoveHandler(CreateAccountEvent, value);
        }
        public event RoutedEventHandler UsernameNextScreenEventHandler
        {
            add => AddHandler(UsernameNextScreenEvent, value);
            remove => RemoveHandler(UsernameNextScreenEvent, value);
        }

        public event RoutedEventHandler PasswordChanged
        {
            add => AddHandler(PasswordChangedEvent, value);
            remove => RemoveHandler(PasswordChangedEvent, value);
        }

        public event RoutedEventHandler TokenGranted
        {
            add => AddHandler(TokenGrantedEvent, value);
            remove => RemoveHandler(TokenGrantedEvent, value);
        }
        public event RoutedEventHandler BackPressed
        {
            add => AddHandler(BackPressedEvent, value);
            remove => RemoveHandler(BackPressedEvent, value);
        }
        public event ClientModeHandler ClientModeLoaded
        {
            add => AddHandler(ClientModeLoadedEvent, value);
            remove => RemoveHandler(ClientModeLoadedEvent, value);
        }

        /// <summary>
        /// The Raise helpers below each build fresh arguments for one routed event and raise it
        /// from this control.
        /// </summary>
        private void RaiseTokenGrantedEvent()
        {
            var args = new RoutedEventArgs(TokenGrantedEvent);
            RaiseEvent(args);
        }

        private void RaiseValidationFailedEvent(string errorMessage)
        {
            var evt = new ValidationFailedEventArgs(ValidationFailedEvent, errorMessage);
            RaiseEvent(evt);
        }

        /// <summary>
        /// The configuration object is passed through unchanged to ClientModeLoaded handlers.
        /// </summary>
        private void RaiseClientModeLoadedEvent(ClientSsoConfiguration config)
        {
            var args = new ClientConfigurationEventArgs(ClientModeLoadedEvent, config);
            RaiseEvent(args);
        }

        private void RaisePasswordChangedEvent()
        {
            var args = new RoutedEventArgs(PasswordChangedEvent);
            RaiseEvent(args);
        }

        private void RaiseCreateAccountEventClickedEvent()
        {
            RaiseEvent(new RoutedEventArgs(CreateAccountEvent));
        }

        private void RaiseResetPasswordClickedEvent()
        {
            RaiseEvent(new RoutedEventArgs(ResetPasswordEvent));
        }

        private void RaiseUsernameNextScreenEvent()
        {
            RaiseEvent(new RoutedEventArgs(UsernameNextScreenEvent));
        }


        private void RaiseBackPressedEvent()
        {
            RaiseEvent(new RoutedEventArgs(BackPressedEvent));
        }
        #endregion

        #region Link Overrides

        /// <summary>
        /// The three fixed links open external pages through OpenUrl and raise no routed event.
        /// </summary>
        private void PrivacyLink_Open(object sender, RoutedEventArgs args)
        {
            OpenUrl("https://www.vendor.example/privacy-policy");
        }

        private void AboutLink_Open(object sender, RoutedEventArgs args)
        {
            OpenUrl("https://www.vendor.example/about");
        }

        private void HelpLink_Open(object sender, RoutedEventArgs args)
        {
            OpenUrl("https://www.vendor.example/support");
        }

        /// <summary>
        /// Raises CreateAccount before opening the page, so host handlers run even if the browser
        /// fails to start. The page address depends on the current authentication server profile.
        /// </summary>
        private void CreateAccountLink_Open(object sender, RoutedEventArgs args)
        {
            RaiseCreateAccountEventClickedEvent();
            OpenUrl(BuildUrl("registration/accountcreate.aspx"));
        }

        /// <summary>
        /// Same order as account creation: raise ResetPassword first, then open the server-relative
        /// page.
        /// </summary>
        private void ResetPasswordLink_Open(object sender, RoutedEventArgs args)
        {
            RaiseResetPasswordClickedEvent();
            OpenUrl(BuildUrl("registration/resetpassword.aspx"));
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Runs on first templating and again after every ShowEntryScreen, because each stage style
        /// brings a new template with new part instances that must be fetched and wired again.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ExpiredPasswordText = GetTemplateChild("PART_ExpiredPassword") as TextBlock;
            UsernameText = GetTemplateChild("PART_UsernameInput") as TextBox;
            PasswordBoxText = GetTemplateChild("PART_PasswordInput") as PasswordBox;
            ConfirmPasswordText = GetTemplateChild("PART_ConfirmPasswordInput") as PasswordBox;
            OldPasswordBoxText = GetTemplateChild("PART_OldPasswordInput") as PasswordBox;
            RememberMeCheckBox = GetTemplateChild("PART_RememberMe") as CheckBox;
            // Writes false into the stored property for bindings. Reading PasswordsMatch
            // afterwards still recomputes from the password boxes.
            PasswordsMatch = false;
            // Keeps keyboard focus off the control itself, so Tab moves straight between the inner
            // inputs.
            IsTabStop = false;
            // Must follow the part lookups above, because AttachEvents subscribes to the boxes
            // just stored in these properties.
            AttachEvents();
        }

        #endregion

        #region Gesture Overrides
        /// <summary>
        /// The handler for the Next button has three paths. In change mode it submits the old and
        /// new passwords. In auto or global catalog mode it resolves configuration for the
        /// username. Otherwise it moves on to password entry.
        /// </summary>
        private void NextScreen_Action(object sender, RoutedEventArgs args)
        {
            if (CredentialDisplayMode.IsPasswordChangeMode)
            {
                // OldSecurePassword holds the old-password box content from its last change.
                // SecurePassword holds whichever of the new or confirm boxes changed last.
                ChangePasswordValidator?.ChangePassword(this, Username, new Secret(OldSecurePassword), new Secret(SecurePassword));
            }
            else if (CredentialDisplayMode.IsAutoMode || CredentialDisplayMode.IsGlobalCatalogMode)
            {
                // The cache is saved before the configuration lookup, so the remembered username
                // is stored even when that lookup fails.
                UpdateUsernameCache();
                // With no ConfigurationResult set, autoResult is null and HandleConfiguration
                // reports a validation failure with a null message.
                var autoResult = ConfigurationResult?.Configuration(Username);
                HandleConfiguration(autoResult);
            }
            else
            {
                // Order matters here. The cache is saved and UsernameNextScreen is raised while
                // still on the username screen, and the setter then switches the style to password
                // entry.
                UpdateUsernameCache();
                RaiseUsernameNextScreenEvent();
                CredentialDisplayMode = CredentialDisplayMode.ConfiguredForPasswordEntry();
            }
        }

        /// <summary>
        /// Persists or forgets the username according to IsRemembered. When IsRemembered is false,
        /// the file is deleted, so a later LoadCachedUsername leaves the username field as it is.
        /// </summary>
        private void UpdateUsernameCache()
        {
            try
            {
                // File.WriteAllText does not create folders. If the obrabex\6 folder under roaming
                // AppData is missing, the write throws, is only traced, and nothing is remembered.
                var pathToFile =
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obrabex", "6",
                        "login.dat");
                if (IsRemembered)
                {
                    File.WriteAllText(pathToFile, Username);
                }
                else
                {
                    if (File.Exists(pathToFile))
                    {
                        File.Delete(pathToFile);
                    }
                }
            }
            catch (Exception e)
            {
                // Any I/O error is written only to trace output, so the sign-in flow continues
                // unaffected.
                Trace.Write(e.Message);
            }
        }

        /// <summary>
        /// A non-null SSO configuration raises ClientModeLoaded. A null result or a null
        /// configuration instead sets ErrorMessage from the result, which may be null, and raises
        /// ValidationFailed.
        /// </summary>
        private void HandleConfiguration(IAutoConfigurationResult configResult)
        {
            if (configResult?.ClientSsoConfiguration != null)
            {
                RaiseClientModeLoadedEvent(configResult.ClientSsoConfiguration);
            }
            else
            {
                ErrorMessage = configResult?.ErrorMessage;
                RaiseValidationFailedEvent(ErrorMessage);
            }
        }

        /// <summary>
        /// Clears the error, lets the host react through BackPressed, then returns to username
        /// entry. That screen reloads the cached username.
        /// </summary>
        private void BackScreen_Action(object sender, RoutedEventArgs args)
        {
            ErrorMessage = string.Empty;
            RaiseBackPressedEvent();
            CredentialDisplayMode = CredentialDisplayMode.ConfiguredForUsernameEntry();
        }

        /// <summary>
        /// Switches to the loading screen first, then validates on a thread-pool thread so the UI
        /// stays responsive. The result comes back through ValidationSuccess or ValidationFailure.
        /// </summary>
        private void Login_Action(object sender, RoutedEventArgs args)
        {
            CredentialDisplayMode = CredentialDisplayMode.ConfiguredForLoadingScreen();
            // Dependency properties can only be read on the dispatcher thread, so both values are
            // copied into locals here before the worker lambda captures them.
            string username = Username;
            SecureString securePwd = SecurePassword;
            Task.Run(() =>
            {
                // With no CredentialValidation set, nothing runs and the control stays on the
                // loading screen.
                CredentialValidation?.ValidateCredentials(this, username, new Secret(securePwd));
            });
        }


        /// <summary>
        /// Joins the current profile's server UI address and the relative page with one slash. For
        /// example, a server value "S" and "registration/resetpassword.aspx" give
        /// "S/registration/resetpassword.aspx".
        /// </summary>
        private string BuildUrl(string url)
        {
            return AuthServerProfile.Current.AuthenticationServerUI + "/" + url;
        }

        /// <summary>
        /// Hands the address to Process.Start. Any exception it throws is discarded, so a failed
        /// launch has no visible effect.
        /// </summary>
        private void OpenUrl(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception)
            {

            }
        }
        #endregion

        #region Public and Private Methods

        /// <summary>
        /// Lets the host put focus on the password box, for example after showing the password
        /// screen. It does nothing when the template has no password part.
        /// </summary>
        public void SetPasswordEntryFocus()
        {
            PasswordBoxText?.Focus();
        }

        /// <summary>
        /// Uses WeakEventManager so the parts hold only weak references to this control. Because
        /// every screen switch discards the old template parts, subscriptions on those parts do not
        /// keep the control alive.
        /// </summary>
        private void AttachEvents()
        {
            var privacyLink = GetTemplateChild("PART_Privacy") as TextBlock;
            if(privacyLink != null) WeakEventManager<UIElement, RoutedEventArgs>.AddHandler(privacyLink,"MouseLeftButtonDown", PrivacyLink_Open);

            var aboutLink = GetTemplateChild("PART_About") as TextBlock;
            if (aboutLink != null) WeakEventManager<UIElement, RoutedEventArgs>.AddHandler(aboutLink, "MouseLeftButtonDown", AboutLink_Open);
     
            var helpLink = GetTemplateChild("PART_Help") as TextBlock;
            if (helpLink != null) WeakEventManager<UIElement, RoutedEventArgs>.AddHandler(helpLink, "MouseLeftButtonDown", HelpLink_Open);

            var resetPasswordLink = GetTemplateChild("PART_ForgotPassword") as TextBlock;
            if (resetPasswordLink != null) WeakEventManager<UIElement, RoutedEventArgs>.AddHandler(resetPasswordLink, "MouseLeftButtonDown", ResetPasswordLink_Open);

            var createAccountLink = GetTemplateChild("PART_CreateAccount") as TextBlock;
            if (createAccountLink != null) WeakEventManager<UIElement, RoutedEventArgs>.AddHandler(createAccountLink, "MouseLeftButtonDown", CreateAccountLink_Open);

            var next = GetTemplateChild("PART_UiButtonSignNext") as Button;
            if (next != null) WeakEventManager<ButtonBase, RoutedEventArgs>.AddHandler(next, "Click", NextScreen_Action);

            var back = GetTemplateChild("PART_BackButton") as Button;
            if (back != null) WeakEventManager<ButtonBase, RoutedEventArgs>.AddHandler(back,"Click", BackScreen_Action);

            var login = GetTemplateChild("PART_UiButtonButtonPasswordLogin") as Button;
            if (login != null) WeakEventManager<ButtonBase, RoutedEventArgs>.AddHandler(login,"Click", Login_Action);



            // The new and confirm boxes share one handler, so SecurePassword and HasValue always
            // reflect whichever of the two was edited most recently.
            if (PasswordBoxText != null) WeakEventManager<PasswordBox, RoutedEventArgs>.AddHandler(PasswordBoxText, "PasswordChanged", PasswordBoxTextOnTextChanged);

            if (ConfirmPasswordText != null) WeakEventManager<PasswordBox, RoutedEventArgs>.AddHandler(ConfirmPasswordText, "PasswordChanged", PasswordBoxTextOnTextChanged);

            if (OldPasswordBoxText != null) WeakEventManager<PasswordBox, RoutedEventArgs>.AddHandler(OldPasswordBoxText, "PasswordChanged", OldPasswordBoxTextOnTextChanged);

            // Both Checked and Unchecked are wired so IsRemembered follows the box in both
            // directions. UpdateUsernameCache reads it when the user moves past the username
            // screen.
            if (RememberMeCheckBox != null) WeakEventManager<CheckBox, RoutedEventArgs>.AddHandler(RememberMeCheckBox, "Checked", IsCheckedChanged);
            if (RememberMeCheckBox != null) WeakEventManager<CheckBox, RoutedEventArgs>.AddHandler(RememberMeCheckBox, "Unchecked", IsCheckedChanged);
        }

        private void IsCheckedChanged(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            // An indeterminate checkbox (null IsChecked) counts as not remembered.
            if (checkBox != null) IsRemembered = checkBox.IsChecked.GetValueOrDefault();
        }

        /// <summary>
        /// Records the old password for the change request and recomputes the match state, since
        /// the rule needs all three boxes filled.
        /// </summary>
        private void OldPasswordBoxTextOnTextChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox1 = (PasswordBox)sender;
            OldSecurePassword = passwordBox1.SecurePassword;
            PasswordsMatch = PasswordsAreValid();
        }

        private void PasswordBoxTextOnTextChanged(object sender, RoutedEventArgs e)
        {
            var passwordBox1 = (PasswordBox) sender;
            SecurePassword = passwordBox1.SecurePassword;
            // A null SecurePassword makes the lifted comparison false, so HasValue is true only
            // when at least one character has been entered.
            HasValue = SecurePassword?.Length > 0;
            PasswordsMatch = PasswordsAreValid();
        }

        /// <summary>
        /// The match is checked only when all three password parts exist and each holds at least
        /// one character. Otherwise the method reports true and clears PasswordsMatchValuesEntered,
        /// so a partly filled form shows no mismatch.
        /// </summary>
        private bool PasswordsAreValid()
        {
            if (PasswordBoxText != null && ConfirmPasswordText != null && OldPasswordBoxText != null  && PasswordBoxText.SecurePassword.Length > 0 && ConfirmPasswordText.SecurePassword.Length > 0 && OldPasswordBoxText.SecurePassword.Length>0)
            {
                var pwd1 = new Secret(PasswordBoxText.SecurePassword);
                var pwd2 = new Secret(ConfirmPasswordText.SecurePassword);
                // Both new-password entries are unprotected and compared as values. For example,
                // "abc" and "abc" give true, while "abc" and "abd" give false and set
                // PasswordsMatchValuesEntered to false.
                bool pwdsAreEqual = pwd1.Unprotect().Equals(pwd2.Unprotect());
                PasswordsMatchValuesEntered = pwdsAreEqual;
                return pwdsAreEqual;
            }

            PasswordsMatchValuesEntered = false;
            return true;
        }


        /// <summary>
        /// The loading stage has no input to focus. It only swaps the style while validation runs.
        /// </summary>
        private void ShowLoadingScreen()
        {
            ShowEntryScreen("LoadingScreen");
        }

        /// <summary>
        /// Focus is requested after ShowEntryScreen, because only then does PasswordBoxText refer
        /// to the new template's box.
        /// </summary>
        private void ShowPasswordEntryScreen()
        {
            ShowEntryScreen("PasswordEntryScreen");
            PasswordBoxText?.Focus();
        }

        /// <summary>
        /// Switches to the username style. It then loads any cached username and pushes the
        /// Username value into the freshly templated text box.
        /// </summary>
        private void ShowUsernameEntryScreen()
        {
            ShowEntryScreen("LoginEntryScreen");
            UsernameText?.Focus();

            // May overwrite Username with the file contents, so the text box assignment below
            // shows the cached name rather than the previous value.
            LoadCachedUsername();

            // handle changes to application theme (which removes existing textbox data by reresenting entry screen)
            if (UsernameText != null) UsernameText.Text = Username;
        }


        /// <summary>
        /// Reads the same file that UpdateUsernameCache writes. An existing file sets Username and
        /// ticks IsRemembered, while a missing file leaves both unchanged.
        /// </summary>
        private void LoadCachedUsername()
        {
            try
            {
                var pathToFile =
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "obrabex", "6",
                        "login.dat");
                if (File.Exists(pathToFile))
                {
                    Username = File.ReadAllText(pathToFile);
                    IsRemembered = true;
                }
            }
            catch (Exception e)
            {
                Trace.Write(e.Message);
            }
        }

        /// <summary>
        /// Swaps to the change-password style and recomputes the match state against the new
        /// template's boxes. It then focuses the old-password box first.
        /// </summary>
        private void ShowPasswordChangeScreen()
        {
            ShowEntryScreen("ChangePassEntryScreen");
            PasswordsMatch = PasswordsAreValid();
            OldPasswordBoxText?.Focus();
        }

        /// <summary>
        /// The style change must come before ApplyTemplate. ApplyTemplate builds the new template's
        /// visual tree and runs OnApplyTemplate, which refreshes every part reference.
        /// </summary>
        private void ShowEntryScreen(string mode)
        {
            ChangeAppearance(mode);
            ApplyTemplate();
        }

        /// <summary>
        /// Looks up a style keyed by this type plus the stage name, such as PasswordEntryScreen. If
        /// no matching Style resource is found, the current style stays in place.
        /// </summary>
        private void ChangeAppearance(string mode)
        {
            if (TryFindResource(new ComponentResourceKey(typeof(CredentialsEntry), mode)) is Style style)
                Style = style;
        }

        #endregion
    }
}
