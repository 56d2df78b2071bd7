/*
 * Builds two upload tasks whose container files are already written, stops one and cancels the
 * other before either runs, then runs both inside the fixture's UnderPolicy with a ServerUpload
 * mechanism and its text. Afterwards only the cancelled task's container file should still exist.
 */
using System;
using System.IO;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using Xunit;

/// <summary>051's upload task stopped or cancelled before its upload.</summary>
[Collection("add-in")]
public sealed class UploadTests : IClassFixture<SendFixture>
{
    private readonly SendFixture _f;

    public UploadTests(SendFixture fixture) => _f = fixture;

    [Fact]
    public void StoppedUpload_DeletesItsContainer_ACancelledOneKeepsItForAResume()
    {
        var location = new UploadLocation { Server = new ServerLocation { Uri = new Uri("http://127.0.0.1:9/lft/") } };
        var dem = new DataExchangeMechanism { Id = "up", Type = DEMType.ServerUpload, Configuration = new ServerUpload_DEMConfiguration { UploadLocation = location } };
        // The two tasks get different bytes, so each has its own temp file and its own recorded
        // hash.
        var (stopped, cancelled) = (WrittenTask(new byte[] { 1, 2, 3 }), WrittenTask(new byte[] { 4, 5, 6 }));
        // Stop and Cancel are both called before Run, so each task already holds that state when
        // it starts.
        stopped.Stop();
        cancelled.Cancel();
        _f.UnderPolicy(dem, Text, () =>
        {
            stopped.Run();
            cancelled.Run();
        });

        Assert.False(File.Exists(stopped.ContainerFile));
        Assert.True(File.Exists(cancelled.ContainerFile));
        // The cancelled task leaves its container in place, so the test deletes it itself.
        File.Delete(cancelled.ContainerFile);
    }

    private static readonly DEMText Text = new DEMText { TextId = "@ServerUpload", Text = "Download it.", TextHtml = "<p>Download it.</p>" };

    /// <summary>A task whose container was written before (its hash recorded), so that it goes on to the upload.</summary>
    private static UploadEmailTask WrittenTask(byte[] bytes)
    {
        // The recorded hash is the MD5 of the same bytes written to the file, so the hash matches
        // the file's contents.
        var file = Path.GetTempFileName();
        File.WriteAllBytes(file, bytes);
        return new UploadEmailTask(Guid.NewGuid())
        {
            ContainerFile = file,
            ContainerHash = CryptoFactory.CreateMD5().ComputeHash(bytes),
            MediaInfo = new MediaInfo { DEMId = "up", Properties = new MediaProperties { DownloadUrl = "https://dl.example.org/lft/Q3_report-1a2b3c4d5e6f7a8b.switch" }, Contents = new MediaContents() },
        };
    }
}
