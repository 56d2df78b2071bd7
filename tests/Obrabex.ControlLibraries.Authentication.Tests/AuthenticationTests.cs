/*
 * Runs the authentication services as AddAuthentication registers them in Autofac. The server
 * connection, server and client settings, and registry are replaced by Stub proxies backed by the
 * test's fields. The container is built lazily on first Resolve, so each test sets fields such as
 * _issue, _server or _deviceId first. The stubs read those fields when called, so later changes
 * are seen too. Tokens are plain strings built by Token, and each GetToken call is logged in
 * _requested so tests can check whether the server was asked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Authentication;
using Autofac;
using Obrabex.Common.Crypto;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication;
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.ControlLibraries.Authentication.ErrorCodes;
using Obrabex.ControlLibraries.Authentication.Extensions.DependencyInjection;
using Obrabex.ControlLibraries.Authentication.Models;
using Obrabex.ControlLibraries.Authentication.Services;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Libraries.MachineEnvironments.Settings;
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Libraries.Registrar.CurrentUser;
using Obrabex.Libraries.Registrar.Machine;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The part as AddAuthentication joins it, with the server, settings and registry as fakes.</summary>
public sealed class AuthenticationTests : IDisposable
{
    /// <summary>
    /// The per-test root for the XDG directories, deleted in Dispose.
    /// </summary>
    private readonly string _home = Path.Combine(Path.GetTempPath(), "auth-tests-" + Guid.NewGuid().ToString("N"));
    /// <summary>
    /// The property bag of the server-configuration stub. EsiHost matches the host in Token's
    /// strings and in the expected token path.
    /// </summary>
    private readonly Dictionary<string, object> _server = new() { ["EsiHost"] = "esi.test", ["IdpHost"] = "" };
    /// <summary>
    /// Backs the current-user settings stub: Write calls store here and property reads come from
    /// here.
    /// </summary>
    private readonly Dictionary<string, object> _userRegistry = new();
    private readonly List<string> _requested = new();
    /// <summary>
    /// By default the server rejects every token request; tests that need a token replace this.
    /// </summary>
    private Func<string> _issue = () => throw new AuthenticationException("rejected");
    /// <summary>
    /// A null _loginUri makes GetLoginUri throw, and _deviceId is what the machine-settings stub
    /// reports.
    /// </summary>
    private string _loginUri, _deviceId;
    private bool _autoWsfed;
    private IContainer _container;

    public AuthenticationTests()
    {
        // These process-wide variables send per-user data and config storage under _home, where
        // the token and device-cookie files are expected.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_home, "local"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "roaming"));
    }

    public void Dispose()
    {
        _container?.Dispose();
        // The cookie is static, so it is reset here to keep one test's value from reaching the
        // next.
        AuthServerProfile.Cookie = null;
        if (Directory.Exists(_home)) Directory.Delete(_home, true);
    }

    private static string Token(string user, string type, int minutes) =>
        $"$token:{user}:{DateTime.UtcNow.AddMinutes(minutes).ToFileTimeUtc():X}:{type}/esi.test:127.0.0.1:{DateTime.UtcNow.ToFileTimeUtc():X}:x";

    /// <summary>
    /// Builds the container on first use only, so fields set earlier in a test shape the stubs.
    /// </summary>
    private T Resolve<T>() => (_container ??= Build()).Resolve<T>();

    private IContainer Build()
    {
        // GetToken records the requested type and answers with _issue, which may throw.
        // GetLoginUri throws when no login URI is set. Other calls return null, which Stub turns
        // into a default for value types.
        var connection = Stub<IServiceConnection>.Of(calls: (name, args) =>
        {
            if (name == "GetToken") { _requested.Add(((TokenRequest)args[0]).TokenType); return _issue(); }
            if (name == "GetLoginUri") return _loginUri ?? throw new AuthenticationException("unknown user");
            return null;
        });
        var b = new ContainerBuilder();
        b.AddAuthentication();
        b.RegisterInstance(Stub<IServiceConnectionFactory>.Of(calls: (n, a) => connection));
        // LoadDefault with one argument hands that argument back.
        b.RegisterInstance(Stub<IEsiServerConfiguration>.Of(_server, (n, a) => n == "LoadDefault" && a.Length == 1 ? a[0] : null));
        // The lambda reads _autoWsfed each time it is called, not once when the container is
        // built.
        b.RegisterInstance(Stub<IClientConfiguration>.Of(calls: (n, a) => Stub<IUserSettings>.Of(new() { ["AutoWsfed"] = _autoWsfed })));
        // LocalMachineSwitch returns machine settings holding the current _deviceId. Any other
        // call returns user settings whose Write methods store into _userRegistry under the name
        // after "Write"; for example, WriteDeviceCookie sets the DeviceCookie entry.
        b.RegisterInstance(Stub<IEsiRegistry>.Of(calls: (n, a) => n == "LocalMachineSwitch"
            ? Stub<ILocalMachineSettings>.Of(new() { ["DeviceId"] = _deviceId })
            : Stub<ICurrentUserSettings>.Of(_userRegistry, (m, v) => m.StartsWith("Write") ? _userRegistry[m.Substring(5)] = v[0] : null)));
        b.RegisterInstance<ITraceSource<TraceCodes>>(new NullTraceSource<TraceCodes>());
        return b.Build();
    }

    /// <summary>
    /// Saves a refresh token protected with the computer appended and marked for automatic sign-in.
    /// It goes through the same factory the services read from.
    /// </summary>
    private void Store(string token, ClientSsoMode mode = ClientSsoMode.None) =>
        Resolve<IPersistentRefreshTokenFactory>().Save(new PersistentRefreshToken(Secret.FromString(token).Protect(SecretProtection.AppendComputer)) { Mode = mode, AutoSignIn = true });

    [Fact]
    public void Authenticate_ReusesStoredToken_CheckingItWithTheServerOnlyWhenOnline()
    {
        Store(Token("alice", "Refresh", 60));
        _issue = () => Token("alice", "Full", 10);
        var auth = Resolve<IAuthenticationService>();

        // Offline by default, the stored token answers and the server is not asked.
        Assert.Equal("alice", auth.Authenticate("alice").Username);
        Assert.Empty(_requested);

        // Once online, the stored refresh token is exchanged for one Full token, and the
        // upper-case name still finds alice's token.
        auth.Network().WorkOnline();
        var token = auth.Authenticate("ALICE");
        Assert.True(token.IsAlive);
        Assert.Equal(new[] { "Full" }, _requested);
    }

    /// <summary>
    /// Store saves with mode None. An expired token, or an adfs IdpHost against that None token,
    /// yields no live token; neither case contacts the server.
    /// </summary>
    [Theory]
    [InlineData("", 60, true)]
    [InlineData("", -5, false)]
    [InlineData("adfs://idp.test/adfs/ls", 60, false)]
    public void OfflineAuthenticate_ReturnsOnlyAnAliveTokenOfTheConfiguredMode(string idpHost, int minutesLeft, bool returned)
    {
        _server["IdpHost"] = idpHost;
        Store(Token("alice", "Refresh", minutesLeft));

        Assert.Equal(returned, Resolve<IAuthenticationService>().OfflineAuthenticate().IsAlive);
        Assert.Empty(_requested);
    }

    [Fact]
    public void OfflineAuthenticate_UnreadableStoredToken_GivesEmptyToken()
    {
        // The stored value decrypts but is not a parsable token, so offline sign-in gives an empty
        // token rather than an exception.
        Resolve<IPersistentRefreshTokenFactory>().Save(new PersistentRefreshToken
        {
            XmlToken = Secret.FromString("not-a-token").Protect(SecretProtection.Xml).ToXmlString(),
            RenewAt = DateTime.UtcNow
        });

        Assert.False(Resolve<IAuthenticationService>().OfflineAuthenticate().IsAlive);
    }

    [Fact]
    public void AcquireSessionToken_ExchangesRefreshTokens_KeepsLiveOnes_RejectsUnreadable()
    {
        var tokens = Resolve<ITokenManagement>();
        _issue = () => Token("alice", "Full", 10);
        var live = Secret.FromString(Token("alice", "Full", 10));

        // A Refresh token is swapped for a Full one through the server, and a live Full token
        // comes back as the same instance. Junk yields an empty secret. Only the first case
        // reaches the server.
        Assert.Equal("Full", TokenDetails.Parse(tokens.AcquireSessionToken(Secret.FromString(Token("alice", "Refresh", 60)))).TokenType);
        Assert.Same(live, tokens.AcquireSessionToken(live));
        Assert.True(tokens.AcquireSessionToken(Secret.FromString("junk")).IsEmpty);
        Assert.Equal(new[] { "Full" }, _requested);
    }

    [Fact]
    public void RenewToken_SavesTheRenewedRefreshToken()
    {
        Store(Token("alice", "Refresh", 5));
        var factory = Resolve<IPersistentRefreshTokenFactory>();
        _issue = () => Token("alice", "Refresh", 120);

        // The stored token has five minutes left, and the server hands back a 120-minute refresh
        // token.
        var renewed = Resolve<ITokenManagement>().RenewToken(new UserToken(factory.Load()));

        Assert.True(renewed.ExpirationUtc > DateTime.UtcNow.AddMinutes(100));
        // Loading again shows the renewed token was saved.
        Assert.Equal(renewed.ExpirationUtc, new UserToken(factory.Load()).ExpirationUtc);
        Assert.Equal(new[] { "Refresh" }, _requested);
    }

    [Fact]
    public void RenewToken_RejectedByServer_ReportsAuthenticationFailure()
    {
        Store(Token("alice", "Refresh", 5));
        var failures = new List<TokenResultFailedType>();
        var tokens = Resolve<ITokenManagement>();
        // TokenResults records the failure type passed as each call's first argument.
        tokens.TokenResults = Stub<ITokenResults>.Of(calls: (n, a) => { failures.Add((TokenResultFailedType)a[0]); return null; });

        // _issue still throws, so the server rejects the renewal.
        var renewed = tokens.RenewToken(new UserToken(Resolve<IPersistentRefreshTokenFactory>().Load()));

        Assert.False(renewed.IsAlive);
        // The failure types are shared instances, so they are compared by reference.
        Assert.Same(TokenResultFailedTypes.AuthenticationFailed, Assert.Single(failures));
    }

    [Theory]
    [InlineData("wsfed://idp.test/adfs/ls", true, true, false)]
    [InlineData("wsfed://idp.test/adfs/ls", false, false, false)]
    [InlineData("adfs://idp.test/adfs/ls", true, false, true)]
    public void SilentStartUpAndSignOut_FollowTheSsoMode(string idpHost, bool autoWsfed, bool silent, bool signOut)
    {
        _server["IdpHost"] = idpHost;
        _autoWsfed = autoWsfed;
        var tokens = Resolve<ITokenManagement>();

        Assert.Equal(silent, tokens.IsSilentStartUp());
        Assert.Equal(signOut, tokens.IsSignOutAllowed());
    }

    [Fact]
    public void RefreshToken_IsPersistedPerServer_AndDeleted()
    {
        Store(Token("alice", "Refresh", 60), ClientSsoMode.WsFed);
        var tokens = Resolve<ITokenManagement>();

        var loaded = Resolve<IPersistentRefreshTokenFactory>().Load();
        // The token file lives under XDG_DATA_HOME in obrabex/6, in a folder named for the
        // EsiHost.
        Assert.Equal(Path.Combine(_home, "local", "obrabex", "6", "esi.test", "refresh.token"), tokens.TokenPath);
        Assert.Equal(ClientSsoMode.WsFed, loaded.Mode);
        Assert.Equal("alice", new UserToken(loaded).Username);
        // For a 60-minute token the renew time is expected about 30 minutes out, allowing 25 to
        // 31.
        Assert.InRange(loaded.RenewAt.Value, DateTime.UtcNow.AddMinutes(25), DateTime.UtcNow.AddMinutes(31));

        tokens.DeleteToken();
        Assert.Null(Resolve<IPersistentRefreshTokenFactory>().Load());
    }

    [Fact]
    public void DeviceCookie_AtStartUp_ComesFromTheSourceNamedByDeviceId()
    {
        _deviceId = "profile";
        // Resolving builds the container, and Autofac starts IStartable components at build time,
        // which sets the device cookie.
        Resolve<IStartable>();
        // "profile" makes the cookie come from DeviceCookie.dat in the roaming folder, which is
        // written at start-up.
        var cookie = AuthServerProfile.Cookie;
        Assert.Equal(cookie, File.ReadAllText(Path.Combine(_home, "roaming", "obrabex", "6", "DeviceCookie.dat")));
        AuthServerProfile.Cookie = null;
        // A fresh container with the cookie cleared reads the same value back from the file.
        Build().Dispose();
        Assert.Equal(cookie, AuthServerProfile.Cookie);

        _deviceId = "Registry";
        // "Registry" makes a new GUID cookie and writes it to the user registry under
        // DeviceCookie.
        Build().Dispose();
        Assert.True(Guid.TryParse(AuthServerProfile.Cookie, out _));
        Assert.Equal(AuthServerProfile.Cookie, _userRegistry["DeviceCookie"]);

        _deviceId = "$fixed";
        // "$fixed" is taken as the cookie just as it stands.
        Build().Dispose();
        Assert.Equal("$fixed", AuthServerProfile.Cookie);
    }

    [Fact]
    public void SsoConfiguration_ParsesIdpHost_AndFallsBackToDefault()
    {
        // The scheme sets the mode, and the sso-refresh=1 query marks a refresh token as
        // available.
        _server["IdpHost"] = "wsfed://idp.test/adfs/ls?sso-refresh=1";
        var sso = Resolve<ISsoFactory>();
        var config = sso.SsoConfiguration();
        Assert.Equal(ClientSsoMode.WsFed, config.Mode);
        Assert.True(config.RefreshTokenAvailable);

        // The container is already built, but the stub reads _server when called, so the change is
        // seen. An unknown scheme falls back to None.
        _server["IdpHost"] = "bogus://idp.test";
        Assert.Equal(ClientSsoMode.None, sso.SsoConfiguration().Mode);
    }

    [Fact]
    public void AutoAuthenticationIdp_AsksTheServer_AndFallsBackToAuto()
    {
        _loginUri = "saml2://idp.test/sso";
        var entry = Resolve<IAutoLoginEntry>();
        // The scheme of the server's login URI is what comes back.
        Assert.Equal("saml2", entry.AutoAuthenticationIdp("bob@test").Scheme);

        _loginUri = null;
        Assert.Equal(new Uri("auto://"), entry.AutoAuthenticationIdp("bob@test"));
    }
}
