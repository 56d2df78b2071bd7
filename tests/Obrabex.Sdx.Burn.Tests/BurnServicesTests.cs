/*
 * The burn service runs inside a separate AppDomain started by the BurnServer class fixture, which
 * stays up for every test in BurnServicesTests. Each test gets a fresh BurnServicesClient with a
 * Progress recorder, and a temporary directory holding a.txt with the five bytes "hello". Tests
 * start recorder jobs and then wait on Progress.Next for the matching callback. They also query
 * disc state through the client's Service. One test starts this same assembly under mono as a
 * second process, whose Main acts as a client and prints its callbacks for the test to read.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Obrabex.Sdx.Burn;
using Obrabex.Sdx.Project;
using Xunit;

namespace Obrabex.Sdx.Burn.Tests
{
    // The service runs in its own AppDomain, as in its host process: Mono names every IPC server channel "unix", one per domain.
    public sealed class BurnServer : IDisposable
    {
        /// <summary>
        /// Deriving from MarshalByRefObject makes CreateInstanceAndUnwrap return a proxy, so Start
        /// runs inside the new domain.
        /// </summary>
        public class Host : MarshalByRefObject
        {
            public void Start() { new BurnServicesModule().Start(); }
        }

        /// <summary>
        /// Reuses the current setup information so the new domain loads assemblies from the same
        /// place.
        /// </summary>
        readonly AppDomain _domain = AppDomain.CreateDomain("burn-host", null, AppDomain.CurrentDomain.SetupInformation);
        public BurnServer() { ((Host)_domain.CreateInstanceAndUnwrap(typeof(Host).Assembly.FullName, typeof(Host).FullName)).Start(); }
        /// <summary>
        /// Unloading the domain tears down the service started in it.
        /// </summary>
        public void Dispose() { AppDomain.Unload(_domain); }
    }

    /// <summary>
    /// Progress callbacks are turned into short strings and queued in the order they arrive.
    /// </summary>
    class Progress : IBurnProgress
    {
        readonly BlockingCollection<string> _events = new BlockingCollection<string>();
        public int OnLockedFile(Guid guid, string file) { _events.Add("locked " + file); return 1; }
        public void WriteComplete(Guid guid, bool failed) { _events.Add("write " + failed); }
        public void EraseComplete(Guid guid, bool failed) { _events.Add("erase " + failed); }
        public void VerifyComplete(Guid guid, bool failed) { _events.Add("verify " + failed); }
        public void StatusUpdate(BurnStatus status) { _events.Add("status " + status.Status); }

        /// <summary>
        /// Takes events in order and drops those without the prefix, waiting up to 10 s for each.
        /// Dropped events are gone for later calls, and "timeout" is returned so a failed wait
        /// shows up in the assertion.
        /// </summary>
        public string Next(string prefix)
        {
            string e;
            while (_events.TryTake(out e, 10000))
                if (e.StartsWith(prefix))
                    return e;
            return "timeout";
        }
    }

    /// <summary>The client side of a burn, run as its own process by the test below: prints the progress it is called back with.</summary>
    public static class BurnClientProcess
    {
        /// <summary>
        /// args[0] is the path of the file to burn. The job burns it with verify to device 1, and
        /// Main prints the write and verify events for the parent test to read.
        /// </summary>
        public static int Main(string[] args)
        {
            var client = BurnClientServices.Create();
            var progress = new Progress();
            client.Progress = progress;
            var project = new SDXProject("LABEL");
            project.AddFile(@"docs\a.txt", args[0]);
            client.Start(new RecorderControlJob { Action = RecorderAction.Burn, Device = 1, Project = project, Verify = true });
            Console.WriteLine(progress.Next("write"));
            Console.WriteLine(progress.Next("verify"));
            return 0;
        }
    }

    public class BurnServicesTests : IClassFixture<BurnServer>, IDisposable
    {
        readonly Progress _progress = new Progress();
        readonly BurnClientServices _client = BurnClientServices.Create();
        readonly string _dir = Path.Combine(Path.GetTempPath(), "burn-" + Guid.NewGuid().ToString("N"));

        public BurnServicesTests()
        {
            _client.Progress = _progress;
            Directory.CreateDirectory(_dir);
            File.WriteAllText(Path.Combine(_dir, "a.txt"), "hello");
        }

        public void Dispose() { Directory.Delete(_dir, true); }

        SDXProject Project(string missing = null)
        {
            var project = new SDXProject("LABEL");
            project.AddFile(@"docs\a.txt", Path.Combine(_dir, "a.txt"));
            if (missing != null)
                project.AddFile("gone.txt", missing);
            return project;
        }

        [Fact]
        public void ABurnStartedFromAnotherProcessWritesAndVerifiesTheDiscAndReportsBack()
        {
            // Device 1 starts blank, and the burn from the other process must leave it written.
            Assert.True(_client.Service.GetDiscInRecorder(1).Blank);
            // Runs this test assembly under mono, passing the path of a.txt as the only argument.
            var start = new ProcessStartInfo("mono", "\"" + new Uri(typeof(BurnClientProcess).Assembly.CodeBase).LocalPath + "\" \"" + Path.Combine(_dir, "a.txt") + "\"")
            { UseShellExecute = false, RedirectStandardOutput = true };
            string output;
            using (var client = Process.Start(start))
            {
                // Reading all output before waiting keeps the child from blocking on a full output
                // pipe.
                output = client.StandardOutput.ReadToEnd();
                Assert.True(client.WaitForExit(30000));
            }
            Assert.True(output.Contains("write False"), output);
            Assert.Contains("verify False", output);
            Assert.False(_client.Service.GetDiscInRecorder(1).Blank);
        }

        [Fact]
        public void EraseBlanksARewritableDisc()
        {
            // Device 2 starts with data on it and must be blank after a quick erase.
            Assert.False(_client.Service.GetDiscInRecorder(2).Blank);
            _client.Start(new RecorderControlJob { Action = RecorderAction.Erase, Device = 2, Quick = true });
            Assert.Equal("erase False", _progress.Next("erase"));
            Assert.True(_client.Service.GetDiscInRecorder(2).Blank);
        }

        [Fact]
        public void SwitchDiscImageHoldsTheProjectUnderPublic()
        {
            string iso = Path.Combine(_dir, "disc.iso");
            // BuildSwitchDisc writes an image file instead of burning to a device.
            _client.Start(new RecorderControlJob { Action = RecorderAction.BuildSwitchDisc, Project = Project(), File = iso });
            Assert.Equal("write False", _progress.Next("write"));
            string image = File.ReadAllText(iso);
            Assert.Contains("STAND-IN IMAGE LABEL", image);
            Assert.Contains(@"D \private", image);
            Assert.Contains(@"D \public\docs", image);
            // The image is text: a label line, directory lines starting with D, and file lines
            // starting with F giving the path and size (5), followed by the contents. Carriage
            // returns are removed so the check does not depend on line endings.
            Assert.Contains("F \\public\\docs\\a.txt 5\nhello", image.Replace("\r", ""));
        }

        [Fact]
        public void AFileThatCannotBeReadIsReportedAsLocked()
        {
            string missing = Path.Combine(_dir, "gone.txt");
            // The second project file points at a path that does not exist.
            _client.Start(new RecorderControlJob { Action = RecorderAction.BuildSwitchDisc, Project = Project(missing), File = Path.Combine(_dir, "x.iso") });
            // The unreadable file is reported through OnLockedFile, and the write still finishes
            // without failure.
            Assert.Equal("locked " + missing, _progress.Next("locked"));
            Assert.Equal("write False", _progress.Next("write"));
        }

        [Fact]
        public void BurnOnADriveThatCannotWriteReportsWriteFailed()
        {
            // Device 0 cannot write, so the job reports WriteFailed through StatusUpdate.
            Guid job = _client.Start(new RecorderControlJob { Action = RecorderAction.Burn, Device = 0, Project = Project() });
            Assert.Equal("status WriteFailed", _progress.Next("status"));
            // Clears the failed job from the service, which the other tests in the class share.
            _client.Service.ClearJob(job);
        }

        [Fact]
        public void OnlyBurnersAreListedAsRecorders()
        {
            Assert.True(_client.Ping());
            Assert.True(_client.Service.HasBurner());
            // Device 0 is not a burner, so only devices 1 and 2 are listed.
            Assert.Equal(new[] { 1, 2 }, _client.Service.GetRecorders().Select(d => d.Id));
        }

        [Theory]
        [InlineData(DiscType.CDR, 0, 0, true)]
        [InlineData(DiscType.CDR, 1, 100, false)]
        [InlineData(DiscType.CDRW, 1, 100, true)]
        [InlineData(DiscType.CDRW, 0, 50, false)]
        public void BlankFollowsSessionsForWriteOnceDiscsElseFreeBlocks(DiscType type, int sessions, long free, bool blank)
        {
            // Write-once CD-R is blank only with no sessions, even with 0 free blocks. CD-RW is
            // blank when all 100 of 100 blocks are free, even with a session, and not blank at 50.
            Assert.Equal(blank, new DiscInRecorder { DiscType = type, SessionsOnDisc = sessions, FreeBlocksOnDisc = free, TotalBlocksOnDisc = 100 }.Blank);
        }
    }
}
