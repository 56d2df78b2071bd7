using System;
using System.IO;
using System.Linq;
using Autofac;
using Moq;
using Obrabex.Common.Crypto;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.Transfers.Tests;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.SecureMail.Tasks;
using Obrabex.Sdx.PackageProcessor;
using Xunit;
using CommonServiceLocator;

/// <summary>051's upload task sends its written package through the connection factory the add-in registers, to an HTTP location on 127.0.0.1.</summary>
[Collection("add-in")]
public sealed class UploadTests
{
    [Fact]
    public void UploadTask_SendsTheContainerUnderItsDownloadLinksName_ThroughTheRegisteredConnection()
    {
        using (var server = new UploadServer())
        {
            var location = new UploadLocation { Server = new ServerLocation { Uri = new Uri(server.Url + "lft/") }, PackageFilenameTemplate = "[[label]]-[[sguid]].switch" };
            var dem = new DataExchangeMechanism { Id = "up", Type = DEMType.ServerUpload, Configuration = new ServerUpload_DEMConfiguration { UploadLocation = location } };
            var session = new Mock<IEsiSession> { DefaultValue = DefaultValue.Mock };
            Mock.Get(session.Object.Policies()).Setup(p => p.GetDemPolicy()).Returns(new DEMPolicy { Mechanisms = { dem } });
            var b = new ContainerBuilder();
            b.RegisterInstance(new Mock<Obrabex.Libraries.Diagnostics.Logging.ITraceFactory> { DefaultValue = DefaultValue.Mock }.Object);
            // The factory as AddEmailProtection registers it (its assembly scans fail under Mono).
            b.Register(c => new Obrabex.Libraries.Transfers.ConnectionFactory(c.Resolve<Obrabex.Libraries.Diagnostics.Logging.ITraceFactory>().Create<Obrabex.Libraries.Transfers.Logging.TraceEventIds>("Sdx.Transfers")))
                .As<Obrabex.Libraries.Transfers.IConnectionFactory>().SingleInstance();
            b.RegisterInstance(session.Object);
            b.RegisterInstance(Mock.Of<IPackagerServices>());
            var container = b.Build();
            // A container the task wrote before (its hash recorded), so the task goes on to the upload.
            var file = Path.GetTempFileName();
            var bytes = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(file, bytes);
            var task = new UploadEmailTask(Guid.NewGuid())
            {
                ContainerFile = file,
                ContainerHash = CryptoFactory.CreateMD5().ComputeHash(bytes),
                MediaInfo = new MediaInfo { DEMId = "up", Properties = new MediaProperties { DownloadUrl = "https://dl.example.org/lft/Q3_report-1a2b3c4d5e6f7a8b.switch" }, Contents = new MediaContents() },
            };
            var previous = ServiceLocator.IsLocationProviderSet ? ServiceLocator.Current : null;
            var locator = new AutofacServiceLocator(container);
            ServiceLocator.SetLocatorProvider(() => locator);
            try
            {
                task.Run();
            }
            finally
            {
                ServiceLocator.SetLocatorProvider(() => previous);
                container.Dispose();
                File.Delete(file);
            }

            var request = server.Received.Single();
            Assert.Equal(("PUT", "/lft/Q3_report-1a2b3c4d5e6f7a8b.switch", true), (request.Method, request.Path, request.Complete));
            Assert.Equal(bytes, request.Body);
            Assert.Equal("TaskStatusUploadComplete", task.Progress.Message);
        }
    }
}
