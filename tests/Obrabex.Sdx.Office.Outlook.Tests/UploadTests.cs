using System;
using System.IO;
using System.Linq;
using Obrabex.Common.Crypto;
using Obrabex.Libraries.Transfers.Tests;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using Xunit;

/// <summary>051's upload task sends its written package through the connection factory the add-in registers, to an HTTP location on 127.0.0.1.</summary>
[Collection("add-in")]
public sealed class UploadTests : IClassFixture<SendFixture>
{
    private readonly SendFixture _f;

    public UploadTests(SendFixture fixture) => _f = fixture;

    [Fact]
    public void UploadTask_SendsTheContainerUnderItsDownloadLinksName_ThroughTheRegisteredConnection()
    {
        using (var server = new UploadServer())
        {
            var location = new UploadLocation { Server = new ServerLocation { Uri = new Uri(server.Url + "lft/") }, PackageFilenameTemplate = "[[label]]-[[sguid]].switch" };
            var dem = new DataExchangeMechanism { Id = "up", Type = DEMType.ServerUpload, Configuration = new ServerUpload_DEMConfiguration { UploadLocation = location } };
            var bytes = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
            var task = WrittenTask(bytes);
            var file = task.ContainerFile;
            // The task finds the session and the packager's services through the locator the start set.
            _f.UnderPolicy(dem, Text, () =>
            {
                try
                {
                    task.Run();
                }
                finally
                {
                    File.Delete(file);
                }
            });

            var request = server.Received.Single();
            Assert.Equal(("PUT", "/lft/Q3_report-1a2b3c4d5e6f7a8b.switch", true), (request.Method, request.Path, request.Complete));
            Assert.Equal(bytes, request.Body);
            Assert.Equal("TaskStatusUploadComplete", task.Progress.Message);
        }
    }

    [Fact]
    public void StoppedUpload_DeletesItsContainer_ACancelledOneKeepsItForAResume()
    {
        var location = new UploadLocation { Server = new ServerLocation { Uri = new Uri("http://127.0.0.1:9/lft/") } };
        var dem = new DataExchangeMechanism { Id = "up", Type = DEMType.ServerUpload, Configuration = new ServerUpload_DEMConfiguration { UploadLocation = location } };
        var (stopped, cancelled) = (WrittenTask(new byte[] { 1, 2, 3 }), WrittenTask(new byte[] { 4, 5, 6 }));
        stopped.Stop();
        cancelled.Cancel();
        _f.UnderPolicy(dem, Text, () =>
        {
            stopped.Run();
            cancelled.Run();
        });

        Assert.False(File.Exists(stopped.ContainerFile));
        Assert.True(File.Exists(cancelled.ContainerFile));
        File.Delete(cancelled.ContainerFile);
    }

    private static readonly DEMText Text = new DEMText { TextId = "@ServerUpload", Text = "Download it.", TextHtml = "<p>Download it.</p>" };

    /// <summary>A task whose container was written before (its hash recorded), so that it goes on to the upload.</summary>
    private static UploadEmailTask WrittenTask(byte[] bytes)
    {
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
