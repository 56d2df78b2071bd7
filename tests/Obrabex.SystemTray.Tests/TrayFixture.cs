using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Obrabex.SystemTray;
using Xunit;

/// <summary>Runs the tray as Program.Main does, on its own UI thread (under Xvfb when there is no display), and answers its dialogs.</summary>
public sealed class TrayFixture : IDisposable
{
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
        var started = new ManualResetEvent(false);
        _ui = new Thread(() =>
        {
            var context = new SdxTrayApplicationContext();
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
        Assert.True(started.WaitOne(20000));
    }

    public static void Click(Control parent, string text)
    {
        foreach (Control c in parent.Controls)
        {
            if (c is Button b && b.Text == text) { b.PerformClick(); return; }
            Click(c, text);
        }
    }

    public void Dispose()
    {
        SdxTrayApplicationContext.Current.AsyncOperation.Post(o => SdxTrayApplicationContext.Current.ExitThread(), null);
        _ui.Join(5000);
        // An Xvfb started here is left running: killing it while this process still holds its display crashes the host.
        _xvfb?.Dispose();
    }
}

[CollectionDefinition("tray")]
public class TrayCollection : ICollectionFixture<TrayFixture> { }
