using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Common;
using Xunit;

/// <summary>Plays the tray: publishes its session and application objects on the tray's IPC channel.</summary>
[Collection("tray")]
public class TrayIpcTests
{
    public class Tray : MarshalByRefObject, IUserSession, IApplication
    {
        public static RegisteredApp Registered;
        public ConnectionType GetConnectionState() { return ConnectionType.Online; }
        public bool IsUserSignedIn() { return true; }
        public UserAccountInfo GetUserAccountInfo() { return new UserAccountInfo { DisplayName = "Jo" }; }
        public static string AskedPolicy;
        // No policy is held here: the tray's own tests (054) serve real ones to a client in another process.
        public EncodedPolicy GetPolicy(string type) { AskedPolicy = type; return null; }
        public int ProcessId { get { return System.Diagnostics.Process.GetCurrentProcess().Id; } }
        public void RegisterApplication(RegisteredApp app) { Registered = app; }
        public void RemoveApplication(Guid id) { }
    }

    static readonly object Gate = new object();
    static bool _started;

    static void StartTray()
    {
        lock (Gate)
        {
            if (_started) return;
            // The tray's channel name is fixed per session; 054's tests serve it too. Held until this process ends, and
            // let go only once the channel no longer listens (a process that is ending still holds its socket).
            var channel = new CrossProcessLock("obrabex-sdxtray-channel");
            var props = new Hashtable { { "portName", IpcHelper.GetSystemTrayIpcChannelName() }, { "name", "tray-under-test" } };
            var sink = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
            var server = new IpcServerChannel(props, sink);
            ChannelServices.RegisterChannel(server, false);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => { ChannelServices.UnregisterChannel(server); channel.Dispose(); };
            var tray = new Tray();
            RemotingServices.Marshal(tray, "usersession.rem", typeof(IUserSession));
            RemotingServices.Marshal(tray, "application.rem", typeof(IApplication));
            _started = true;
        }
    }

    [Fact]
    public void TheClientReadsSessionStateAndPolicies()
    {
        StartTray();
        var services = TrayServiceFactory.CreateService(false);
        Assert.True(services.UserConnected);
        Assert.Equal("Jo", services.UserAccountInfo.DisplayName);
        Assert.Null(services.DEMPolicy);
        Assert.Equal("DEMPolicy", Tray.AskedPolicy);
        // UserLogin registers a RegisteredApp, which needs an entry assembly; the test host has none.
    }

    [Fact]
    public void TheMonitorSeesTheRunningTray()
    {
        StartTray();
        Assert.True(SystemTrayMonitor.TrayRunning);
    }

    [Fact]
    public void ALoginNamesTheUserWhateverAccountKindTheTraySends()
    {
        Assert.Equal("Jo signed in", new UserLoginEventsArgs(new UserAccountInfo { DisplayName = "Jo" }, true).ToString());
    }
}
