/*
 * Shows a modal sign-in dialog that obtains a user token through single sign-on. A caller builds
 * it with Create, configures it fluently with UsingClientConfiguration, SetOwner and WithUsername,
 * then calls one of the ShowScreen methods, which block until the window closes. Once loaded, the
 * Auth control confirms identity using the stored SSO configuration. When it grants a SAML
 * assertion, RefreshTokenAuthentication exchanges the assertion for a UserToken, which is stored
 * before the window closes, while a fault is shown back in Auth. Auth is cleaned whenever closing
 * runs.
 */
using Autofac.Core;
using Autofac;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication.Controls;
using Obrabex.ControlLibraries.Authentication.ErrorCodes;
using Obrabex.ControlLibraries.Authentication.Extensions;
using Obrabex.ControlLibraries.Authentication.Services;
using Obrabex.ControlLibraries.Authentication.Services.Providers;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.ControlLibraries.Authentication.ViewsResults;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.libraries.OutlookDeveloperFramework;
using Obrabex.Libraries.Bootstrapper;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Sdx.ClientServer.CommonData;
using Microsoft.Web.WebView2.Wpf;
using Microsoft.Web.WebView2.Core;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace Obrabex.ControlLibraries.Authentication.Views;

public partial class AuthenticationView : IPersistentRefreshTokenProvider
{
    #region Fields

    private readonly ITraceSource<TraceCodes> _logger;

    private readonly IEsiServerConfiguration _serverConfiguration;
    private readonly IServiceConnectionFactory _serviceConnectionFactory;
    private readonly IPersistentRefreshTokenFactory _tokenFactory;
    /// <summary>
    /// Not readonly because UsingClientConfiguration sets it after construction; the load and token
    /// handlers read it, so it must be set before the dialog is shown.
    /// </summary>
    private ClientSsoConfiguration _ssoConfig;

    #endregion

    #region Constructors

    /// <summary>
    /// Private, so instances are only made through Create.
    /// </summary>
    private AuthenticationView(IEsiServerConfiguration serverConfiguration, IServiceConnectionFactory serviceConnectionFactory, IPersistentRefreshTokenFactory tokenFactory, ITraceSource<TraceCodes> logger)
    {
        InitializeComponent();
        // Starts with a default-constructed token so callers get a non-null value even when the
        // dialog closes before any token is granted.
        UserToken = new UserToken();

        _serverConfiguration = serverConfiguration;
        _serviceConnectionFactory = serviceConnectionFactory;
        _tokenFactory = tokenFactory;
        _logger = logger;

        // Set the dialog title from the reference item text.
        Title = FileReaderCache.ObrabexFileReader["SignIntoProduct"];

        Auth.ConfigureAuthentication();
        PreviewKeyDown += CredentialEntryView_PreviewKeyDown;
    }

    /// <summary>
    /// Escape closes the dialog without a token, leaving UserToken at its default.
    /// </summary>
    private void CredentialEntryView_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
            Close();
    }

    #endregion

    #region Properties

    public UserToken UserToken
    {
        get;
        private set;
    }

    #endregion

    #region Client facing methods

    internal static AuthenticationView Create(IEsiServerConfiguration serverConfiguration, IServiceConnectionFactory serviceConnectionFactory, IPersistentRefreshTokenFactory tokenFactory,
                                              ITraceSource<TraceCodes> logger) =>
        new AuthenticationView(serverConfiguration, serviceConnectionFactory, tokenFactory, logger);

    public AuthenticationView UsingClientConfiguration(ClientSsoConfiguration ssoConfig)
    {
        _ssoConfig = ssoConfig;
        return this;
    }

    public UserToken ShowScreenAndReturnToken()
    {
        ShowDialog();
        return UserToken;
    }

    /// <summary>
    /// Wraps whatever UserToken holds, default or granted, in a CompleteViewResult; nothing here
    /// tells a cancelled dialog apart.
    /// </summary>
    public ViewResult ShowScreenAndReturnViewResult()
    {
        ShowDialog();
        return new CompleteViewResult(UserToken);
    }

    #endregion

    #region Event handling & data binding

    protected override void OnClosing(CancelEventArgs e)
    {
        base.OnClosing(e);
        // Called after base.OnClosing regardless of e.Cancel, so Auth is cleaned even if closing
        // is cancelled.
        Auth.Clean();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        Auth.ConfirmIdentity(_ssoConfig);
    }

    private void Auth_OnTokenGranted(object sender, RoutedEventArgs e)
    {
        // On success the token is stored before Close, so the ShowScreen methods return it; on a
        // fault the window stays open and Auth displays the fault.
        new RefreshTokenAuthentication(_serviceConnectionFactory, _tokenFactory, _logger).ExchangeSamlAssertion(_ssoConfig.Mode, _serverConfiguration.EsiHost, Auth.SamlAssertion, _ssoConfig.RefreshTokenAvailable)
                                                                                         .Match(token => { UserToken = token; Close(); },
                                                                                                fault => Auth.ShowFault(fault));
    }
        #endregion

        #region Public methods

    /// <summary>
    /// Sets the owner window of this dialog.
    /// </summary>
    /// <returns>The current instance.</returns>
    public AuthenticationView SetOwner(IntPtr windowHandle)
    {
        // Sets the native owner handle, letting a window known only by its handle own this WPF
        // dialog.
        new WindowInteropHelper(this).Owner = windowHandle;
        return this;
    }

    // Sets the username of the user being authenticated.
    public AuthenticationView WithUsername(string username)
    {
        Auth.Username = username;
        return this;
    }
    
    #endregion

    
    
}
