/*
 * Runs the real authentication, diagnostics, machine-environment and registrar services from
 * Autofac against a StandInServer on a free loopback port. The server reads its users from
 * users.txt, one per line, with a sign-in URI where a user has one. The registry, data and config
 * paths all point under a per-test temp folder, which Dispose removes. EsiHost is set to the
 * server's URL after the container is built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Autofac;
using Obrabex.Common.Crypto;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication;
using Obrabex.ControlLibraries.Authentication.Contracts;
using Obrabex.ControlLibraries.Authentication.ErrorCodes;
using Obrabex.ControlLibraries.Authentication.Extensions.DependencyInjection;
using Obrabex.ControlLibraries.Authentication.Services.Providers;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.Libraries.Diagnostics.Extensions.DependencyInjection;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Libraries.MachineEnvironments.Extensions.DependencyInjection;
using Obrabex.Libraries.Registrar.Extensions.DependencyInjection;
using Obrabex.Sdx.ClientServer.CSLib;
using ServerStandIn;
using Xunit;

/// <summary>The sign-in steps that ask the server, as AddAuthentication joins them, against the server stand-in (stubs/Server) on 127.0.0.1.</summary>
public sealed class ServerSignInTests : IDisposable
{
    private readonly string _home = Path.Combine(Path.GetTempPath(), "auth-server-tests-" + Guid.NewGuid().ToString("N"));
    private readonly StandInServer _server;
    private readonly IContainer _container;

    public ServerSignInTests()
    {
        // The registry, local data and roaming config all go under _home, so the user's real
        // profile is not touched.
        Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(_home, "registry"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_home, "local"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "roaming"));
        Directory.CreateDirectory(Path.Combine(_home, "policies"));
        // Alice signs in with her password; Carol's sign-in mode is her organisation's WS-Federation server.
        File.WriteAllText(Path.Combine(_home, "users.txt"), "alice@example.com right Alice\ncarol@example.com pass Carol wsfed://idp.example/adfs/ls\n");
        // Port 0 picks a free port, and the probe is stopped before the server starts so that the
        // port is free for it.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        _server = new StandInServer(((IPEndPoint)free.LocalEndpoint).Port, Path.Combine(_home, "users.txt"), Path.Combine(_home, "policies"));
        free.Stop();
        _server.Start();
        var builder = new ContainerBuilder();
        builder.AddAuthentication().AddDiagnostics().AddMachineEnvironments().AddRegistrar();
        _container = builder.Build();
        // The real configuration service is pointed at the local server after the build.
        _container.Resolve<IEsiServerConfiguration>().EsiHost = _server.Url;
    }

    public void Dispose()
    {
        _container.Dispose();
        _server.Dispose();
        AuthServerProfile.Cookie = null;
        if (Directory.Exists(_home)) Directory.Delete(_home, true);
    }

    [Fact]
    public void AutoLogin_TakesEachUsersSignInModeFromTheServer()
    {
        var entry = _container.Resolve<IAutoLoginEntry>();

        Assert.Null(entry.AutoAuthenticationIdp("alice@example.com"));
        var carol = entry.AutoAuthenticationIdp("carol@example.com");
        Assert.Equal(("wsfed", "idp.example"), (carol.Scheme, carol.Host));
        Assert.Equal(new Uri("auto://"), entry.AutoAuthenticationIdp("nobody@example.com"));
    }

    [Fact]
    public void ChangePassword_StoresTheNewPassword_SavesItsRefreshToken_AndTheOldOneNoLongerSignsIn()
    {
        var results = new List<string>();
        var tokens = _container.Resolve<IPersistentRefreshTokenFactory>();
        // LoginEntry.Modify hands the password-change screen (WPF) this validator, made with its own services.
        var validator = (ChangePasswordValidator)Activator.CreateInstance(typeof(ChangePasswordValidator), BindingFlags.NonPublic | BindingFlags.Instance, null,
            new object[] { _container.Resolve<IServiceConnectionFactory>(), tokens, _container.Resolve<ITraceSource<TraceCodes>>() }, null);
        // The screen stub records the name of each result method the validator calls.
        var screen = Stub<IChangePasswordResults>.Of(calls: (name, args) => { results.Add(name); return null; });

        // The first change succeeds, stores n3w on the server and saves a refresh token for alice.
        validator.ChangePassword(screen, "alice@example.com", Secret.FromString("right"), Secret.FromString("n3w"));
        Assert.Equal("alice@example.com", new UserToken(tokens.Load()).Username);
        // The second change still gives the old password "right", which no longer matches, so it
        // fails.
        validator.ChangePassword(screen, "alice@example.com", Secret.FromString("right"), Secret.FromString("again"));

        Assert.Equal(new[] { "PasswordChangeSuccess", "PasswordChangeFailure" }, results);
    }
}
