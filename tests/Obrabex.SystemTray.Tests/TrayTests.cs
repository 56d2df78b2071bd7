/*
 * Drives the tray application end to end and checks either the session state or the lines printed
 * by a separate client process. Each test starts signed out with its own temp folder. The modal
 * forms the tray opens are answered through the fixture's Answer callback. AnswerLogin installs a
 * callback that fills in and submits the login form, and SignIn then opens that form. Package
 * builds a container and registers its key on the server for one recipient. It can also wrap the
 * package in an envelope, then writes it where the client can open it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Container.Details;
using Obrabex.Sdx.Container.Streams;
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
        // Signing out first means no test inherits a session left by an earlier test in the shared
        // collection.
        SessionManager.SignOut();
        Directory.CreateDirectory(_dir);
    }

    public void Dispose()
    {
        // Clearing the callback stops a later test's forms from being answered by this test's
        // closure.
        _tray.Answer = null;
        SessionManager.SignOut();
        Directory.Delete(_dir, true);
    }

    /// <summary>Answers the tray's login form with a user name and password; a form left open (refused) is cancelled.</summary>
    void AnswerLogin(string user, string password, string choice = null)
    {
        // Resetting here means a form that closes on sign-in leaves Message null, and SignIn
        // reports that as success.
        Message = null;
        _tray.Answer = f =>
        {
            // Any other form, such as a prompt shown before the login form, gets the button named
            // by choice.
            if (!(f is LoginForm))
            {
                TrayFixture.Click(f, choice);
                return;
            }
            // A null user leaves the user field as the form filled it.
            if (user != null)
                f.Controls.Find("user", false).Single().Text = user;
            f.Controls.Find("password", false).Single().Text = password;
            TrayFixture.Click(f, "Sign in");
            // DialogResult still None means the form refused the sign-in and stayed open. Its
            // message is read before Cancel so that the modal call can return.
            if (f.DialogResult == DialogResult.None)
            {
                Message = f.Controls.Find("message", false).Single().Text;
                TrayFixture.Click(f, "Cancel");
            }
        };
    }

    /// <summary>What the login form showed when it was left open.</summary>
    string Message;

    /// <summary>Signs in through the tray's login form; returns the message the form shows when it stays open.</summary>
    string SignIn(string user, string password)
    {
        AnswerLogin(user, password);
        SdxTrayApplicationContext.Current.ShowLoginModal(null, null);
        return Message;
    }

    static string Next(BlockingCollection<string> lines)
    {
        string line;
        // Returning "timeout" instead of throwing lets the following Assert.Equal show which line
        // was expected.
        return lines.TryTake(out line, 30000) ? line : "timeout";
    }

    /// <summary>A client that subscribes through 042's SystemTrayMonitor ("events") or only through the service that
    /// TrayServiceFactory hands out ("service events").</summary>
    [Theory]
    [InlineData("events")]
    [InlineData("service events")]
    public void AClientHearsTheSignInAndTheSignOut(string subscription)
    {
        var lines = new BlockingCollection<string>();
        using (var client = TrayFixture.StartClient(lines, subscription))
        {
            // The client has to report "ready" before the sign-in, or the login event could arrive
            // before it has subscribed.
            Assert.Equal("ready", Next(lines));
            SignIn("jo@example.org", "right");
            Assert.Equal("login True jo@example.org", Next(lines));
            SessionManager.SignOut();
            Assert.Equal("login False jo@example.org", Next(lines));
            // Closing standard input tells the client to exit, and the test then waits up to 30
            // seconds for it.
            client.StandardInput.Close();
            Assert.True(client.WaitForExit(30000));
        }
    }

    [Fact]
    public void SignInWithTheRightPasswordFillsTheAccountAndServesThePolicies()
    {
        Assert.Null(SignIn("jo@example.org", "right"));
        Assert.True(SessionManager.HasSession);
        Assert.Equal("Jo Example", SessionManager.Account.DisplayName);
        Assert.Equal(new[] { "Jo Example", "public,secret", "DEM policy True" }, TrayFixture.RunClient("policies"));
    }

    [Fact]
    public void AWrongPasswordIsRefusedWithTheServersMessageAndLeavesTheTraySignedOut()
    {
        SignIn("jo@example.org", "right");
        // Signing in successfully first shows that a refused attempt also drops the earlier
        // session.
        string message = SignIn("jo@example.org", "wrong");
        Assert.False(SessionManager.HasSession);
        Assert.Equal("Unknown username or password", message);
    }

    [Fact]
    public void AnEmptyUserNameDoesNothing()
    {
        // The blank name gets an empty string rather than null, meaning the form stayed open with
        // no message.
        Assert.Equal("", SignIn(" ", "right"));
        Assert.False(SessionManager.HasSession);
    }

    /// <summary>A package with a.txt = "hello", registered on the server by Al for the recipient; optionally in a gateway envelope.</summary>
    string Package(string recipient, out Guid mediaId, bool envelope = false)
    {
        // The same 32-byte key serves as both data key and header key through Keys.
        var key = Secret.FromRandomBytes(32);
        var container = ContainerFactory.Create();
        container.MediaLabel = "label";
        mediaId = Guid.NewGuid();
        container.SDXParameters = new SDXParameters { MediaId = mediaId, OrganizationId = Guid.NewGuid(), ServerName = "s" };
        container.KeyRetrieval = new Keys(key);
        container.Root.CreateFile("a.txt", true).AddStream(null, Encoding.UTF8.GetBytes("hello"), container.DefaultContentsAlgorithm);
        var package = new MemoryStream();
        container.Write(null, package, ContainerWriteOptions.Default);

        // The server hands the key out packed: byte 0 names the algorithm, the rest is the media key.
        var packed = new byte[33];
        // The 32 key bytes land at indexes 1 to 32 of the 33-byte buffer, after the algorithm
        // byte.
        key.Copy().Unprotect().ToArray().CopyTo(packed, 1);
        // The registering user is not the signed-in user, so only the recipient list decides who
        // may open the package.
        using (var sender = new ServiceConnection(_tray.Server.Url, "al@example.org", Secret.FromString("other")))
            sender.Register(DEMType.Automatic, new MediaId { MediaGuid = mediaId }, new MediaProperties { RecipientList = new[] { new RecipientInfo(recipient, recipient) } }, Secret.FromByteArray(packed), null);

        byte[] bytes = package.ToArray();
        if (envelope)
        {
            var envelopeKey = Secret.FromRandomBytes(32);
            var enveloped = new MemoryStream();
            var processor = new StreamProcessor();
            processor.Add(new EnvelopeEncryptFilter(new byte[] { 1, 2, 3 }, envelopeKey, EncryptionAlgorithmId.Aes256Cbc));
            processor.Process(null, new MemoryStream(bytes), enveloped);
            bytes = enveloped.ToArray();
            // The envelope key is written to the fixture's envelopes file as one line: an
            // identifier, then the base64 key.
            File.WriteAllText(_tray.Envelopes, "AQID " + Convert.ToBase64String(envelopeKey.Copy().Unprotect().ToArray()) + "\n");
        }
        // The file is named after the media id, the same id the client is given to open it.
        string file = Path.Combine(_dir, mediaId + ".switch");
        File.WriteAllBytes(file, bytes);
        return file;
    }

    class Keys : IKeyRetrieval
    {
        readonly Secret _key;
        public Keys(Secret key) { _key = key; }
        /// <summary>
        /// Each request, whatever the operation or algorithm, gets a copy of the one key.
        /// </summary>
        public Secret GetDataKey(IContainer c, KeyOperation o, EncryptionAlgorithmId a, IStreamInfo s) { return _key.Copy(); }
        public Secret GetHeaderKey(IContainer c, KeyOperation o, EncryptionAlgorithmId a, TransactionHeader t) { return _key.Copy(); }
    }

    [Theory]
    [InlineData("jo@example.org", "hello")]
    [InlineData("someone@example.org", "AccessDeniedException RecipientNotAllowed: jo@example.org is not a recipient of this package")]
    public void AClientOpensAPackageRegisteredForItsUserThroughTheTray(string recipient, string result)
    {
        SignIn("jo@example.org", "right");
        Guid mediaId;
        string file = Package(recipient, out mediaId);
        // When the signed-in user is not the recipient, the client prints the exception type and
        // message instead of the content.
        Assert.Equal(new[] { result }, TrayFixture.RunClient("open", file, mediaId.ToString()));
    }

    [Fact]
    public void AGatewayEnvelopeOpensOnceTheGatewayGivesItsStatus()
    {
        SignIn("jo@example.org", "right");
        Guid mediaId;
        string file = Package("jo@example.org", out mediaId, true);
        // The client prints the gateway status line before the unwrapped content.
        Assert.Equal(new[] { "ConnectingToGateway", "hello" }, TrayFixture.RunClient("open", file, mediaId.ToString()));
    }

    [Theory]
    [InlineData("Sign in now", true)]
    [InlineData("Sign in to Switch later", false)]
    public void SignInAsksThenShowsTheLoginForm(string choice, bool signedIn)
    {
        AnswerLogin(null, "right", choice);
        // SignInUser first shows a prompt answered with choice, and only "Sign in now" leads on to
        // the login form.
        Assert.Equal(signedIn, ComUiHelper.SignInUser("jo@example.org", null, false));
        Assert.Equal(signedIn, SessionManager.HasSession);
    }

    /// <summary>
    /// Hands a project to ExtractContainer as its file access, without writing a container first.
    /// </summary>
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
        // The backslash in the project path becomes a "docs" subfolder below the destination.
        project.AddFile(@"docs\a.txt", source);

        string dest = Path.Combine(_dir, "out");
        ComUiHelper.ExtractContainer(new ProjectReader { Files = project }, dest, null);

        Assert.Equal("hello", File.ReadAllText(Path.Combine(dest, "docs", "a.txt")));
        // The second extraction includes a file whose source was never created, and the call fails
        // with FileNotFoundException.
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
        // Every form in this test gets the same button, whichever form it is.
        _tray.Answer = f => TrayFixture.Click(f, button);
        var restrictions = ComUiHelper.GetRestrictions(previous, null, null);
        // A null or unparseable previous value yields no NotBefore. A parsed one is kept with
        // either button and compared in UTC sortable form.
        Assert.Equal(notBefore, restrictions.NotBefore?.ToUniversalTime().ToString("s"));
        Assert.Null(restrictions.NotAfter);
    }
}
