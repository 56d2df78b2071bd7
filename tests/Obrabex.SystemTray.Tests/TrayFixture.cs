using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.SystemTray;
using ServerStandIn;
using Xunit;

/// <summary>
/// Starts the server stand-in on 127.0.0.1 with two users and two policies, points the tray's server setting at it, then
/// runs the tray as Program.Main does, on its own UI thread (under Xvfb when there is no display), and answers its dialogs.
/// </summary>
public sealed class TrayFixture : IDisposable
{
    public static readonly string Dir = Path.Combine(Path.GetTempPath(), "tray-tests-" + Process.GetCurrentProcess().Id);

    /// <summary>
    /// Mono's registry is files: HKLM goes to a store of this run's own (MONO_REGISTRY_PATH, read at the first registry
    /// use, so set as the test assembly loads; the client processes inherit it).
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void UseOwnRegistry()
    {
        if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Dir, "registry"));
    }

    public readonly StandInServer Server;
    public readonly string Envelopes = Path.Combine(Dir, "envelopes.txt");
    readonly Process _xvfb;
    readonly Thread _ui;
    readonly HashSet<Form> _seen = new HashSet<Form>();

    /// <summary>Called on the UI thread for each form the tray shows.</summary>
    public Action<Form> Answer;

    public TrayFixture()
    {
        // The tray's channel name is fixed per session; 042's tests serve it too. Held until this process ends.
        var channel = new CrossProcessLock("obrabex-sdxtray-channel");
        AppDomain.CurrentDomain.ProcessExit += (s, e) => channel.Dispose();
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")))
        {
            _xvfb = Process.Start(new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp") { UseShellExecute = false, RedirectStandardOutput = true });
            Environment.SetEnvironmentVariable("DISPLAY", ":" + _xvfb.StandardOutput.ReadLine().Trim());
        }
        Directory.CreateDirectory(Path.Combine(Dir, "policies"));
        File.WriteAllText(Path.Combine(Dir, "users.txt"), "jo@example.org right Jo Example\nal@example.org other Al\n");
        var labels = new ClassificationPolicy { Labels = { new SecurityLabel { Id = "public", Name = "Public" }, new SecurityLabel { Id = "secret", Name = "Secret" } } };
        File.WriteAllBytes(Path.Combine(Dir, "policies", "labels.xml"), labels.Serialize());
        File.WriteAllBytes(Path.Combine(Dir, "policies", "dem.xml"), new DEMPolicy().Serialize());
        File.WriteAllText(Envelopes, "");
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        int port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        Server = new StandInServer(port, Path.Combine(Dir, "users.txt"), Path.Combine(Dir, "policies"), Envelopes);
        Server.Start();
        // The setting the tray's server calls go to (041's AuthServerProfile reads it at first use).
        Registry.SetValue(@"HKEY_LOCAL_MACHINE\Software\Obrabex\Switch", "Server", Server.Url);

        var started = new ManualResetEvent(false);
        Exception failed = null;
        _ui = new Thread(() =>
        {
            SdxTrayApplicationContext context;
            try
            {
                context = new SdxTrayApplicationContext();
            }
            catch (Exception e)
            {
                failed = e;
                started.Set();
                return;
            }
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible && _seen.Add(f)).ToArray())
                    Answer?.Invoke(form);
            };
            timer.Start();
            started.Set();
            Application.Run(context);
        }) { IsBackground = true };
        _ui.SetApartmentState(ApartmentState.STA);
        _ui.Start();
        Assert.True(started.WaitOne(60000), "The tray did not start within a minute");
        if (failed != null)
            throw new InvalidOperationException("The tray did not start", failed);
    }

    public static void Click(Control parent, string text)
    {
        foreach (Control c in parent.Controls)
        {
            if (c is Button b && b.Text == text) { b.PerformClick(); return; }
            Click(c, text);
        }
    }

    /// <summary>Starts 042's client program (TrayClientProcess) in a second process; its output lines go to the queue.</summary>
    public static Process StartClient(BlockingCollection<string> lines, params string[] args)
    {
        var exe = new Uri(typeof(TrayClientProcess).Assembly.CodeBase).LocalPath;
        var start = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardInput = true };
        var client = new Process { StartInfo = start };
        client.OutputDataReceived += (s, e) => { if (e.Data != null) lines.Add(e.Data); };
        client.Start();
        client.BeginOutputReadLine();
        return client;
    }

    /// <summary>Runs the client to its end and returns what it printed.</summary>
    public static string[] RunClient(params string[] args)
    {
        var lines = new BlockingCollection<string>();
        using (var client = StartClient(lines, args))
        {
            client.StandardInput.Close();
            Assert.True(client.WaitForExit(60000));
            client.WaitForExit();
        }
        return lines.ToArray();
    }

    public void Dispose()
    {
        SdxTrayApplicationContext.Current.AsyncOperation.Post(o => SdxTrayApplicationContext.Current.ExitThread(), null);
        _ui.Join(5000);
        Server.Dispose();
        try { Directory.Delete(Dir, true); } catch (IOException) { }
        // An Xvfb started here is left running: killing it while this process still holds its display crashes the host.
        _xvfb?.Dispose();
    }
}

[CollectionDefinition("tray")]
public class TrayCollection : ICollectionFixture<TrayFixture> { }

namespace System.Runtime.CompilerServices
{
    /// <summary>The compiler's module initializer mark, which net48 does not hold.</summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    sealed class ModuleInitializerAttribute : Attribute { }
}
