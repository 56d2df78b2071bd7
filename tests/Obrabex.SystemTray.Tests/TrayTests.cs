using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Common;
using Obrabex.Sdx.Project;
using Obrabex.Sdx.Project.Container;
using Obrabex.SystemTray;
using Xunit;

[Collection("tray")]
public class TrayTests : IDisposable
{
    readonly TrayFixture _tray;
    readonly string _dir = Path.Combine(Path.GetTempPath(), "tray-" + Guid.NewGuid().ToString("N"));

    public TrayTests(TrayFixture tray)
    {
        _tray = tray;
        SessionManager.SignOut();
        Directory.CreateDirectory(_dir);
    }

    public void Dispose()
    {
        _tray.Answer = null;
        SessionManager.SignOut();
        Directory.Delete(_dir, true);
    }

    [Fact]
    public void ClientsOfSdxCommonReachTheTraysSessionOverIpc()
    {
        var services = TrayServiceFactory.CreateService(false);
        Assert.Equal(Process.GetCurrentProcess().Id, services.Application.ProcessId);
        Assert.False(services.UserConnected);
        Assert.Equal(ConnectionType.Offline, services.ConnectionType);
        Assert.ThrowsAny<InvalidOperationException>(() => services.ServiceConnection.AccessPackage(new MediaAccessRequest()));

        SessionManager.SignIn("jo@example.org");
        Assert.True(services.UserConnected);
        Assert.Equal("jo@example.org", services.UserAccountInfo.DisplayName);
        Assert.Null(services.ClassificationPolicy);
    }

    [Theory]
    [InlineData("Sign in now", true)]
    [InlineData("Sign in to Switch later", false)]
    public void SignInAsksThenShowsTheLoginForm(string choice, bool signedIn)
    {
        _tray.Answer = f =>
        {
            if (f is LoginForm)
            {
                f.Controls.OfType<TextBox>().Single().Text = "jo@example.org";
                TrayFixture.Click(f, "Sign in");
            }
            else
                TrayFixture.Click(f, choice);
        };
        Assert.Equal(signedIn, ComUiHelper.SignInUser("jo", null, false));
        Assert.Equal(signedIn, SessionManager.HasSession);
    }

    class ProjectReader : IContainerReader
    {
        public IFileAccess Files { get; set; }
        public void Dispose() { }
    }

    [Fact]
    public void ExtractContainerWritesThePackageFilesBelowTheFolder()
    {
        string source = Path.Combine(_dir, "a.txt");
        File.WriteAllText(source, "hello");
        var project = new SDXProject("LABEL");
        project.AddFile(@"docs\a.txt", source);

        string dest = Path.Combine(_dir, "out");
        ComUiHelper.ExtractContainer(new ProjectReader { Files = project }, dest, null);

        Assert.Equal("hello", File.ReadAllText(Path.Combine(dest, "docs", "a.txt")));
        Assert.Throws<FileNotFoundException>(() =>
        {
            project.AddFile("gone.txt", Path.Combine(_dir, "gone.txt"));
            ComUiHelper.ExtractContainer(new ProjectReader { Files = project }, dest, null);
        });
    }

    [Theory]
    [InlineData(null, "OK", null)]
    [InlineData("not xml", "Cancel", null)]
    [InlineData("<restrictions><NotBefore>2030-01-02T03:04:05Z</NotBefore></restrictions>", "Cancel", "2030-01-02T03:04:05")]
    [InlineData("<restrictions><NotBefore>2030-01-02T03:04:05Z</NotBefore></restrictions>", "OK", "2030-01-02T03:04:05")]
    public void RestrictionsStartFromThePreviousOnes(string previous, string button, string notBefore)
    {
        _tray.Answer = f => TrayFixture.Click(f, button);
        var restrictions = ComUiHelper.GetRestrictions(previous, null, null);
        Assert.Equal(notBefore, restrictions.NotBefore?.ToUniversalTime().ToString("s"));
        Assert.Null(restrictions.NotAfter);
    }
}
