/*
 * Tests ContainerOpener, which opens a package file with the key returned by an IClientServices
 * access call, handling policy notes and gateway envelope scans on the way when needed. Package()
 * writes a one-file container keyed through Keys, so it opens only when the granted key matches.
 * Each test writes its bytes to a temp file that Dispose deletes. Services answers access and
 * gateway calls from a delegate and a queue set up per test. A test that hooks the static
 * TrayServiceFactory.Create event removes the handler again in finally.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Common;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Container.Details;
using Obrabex.Sdx.Container.Streams;
using Xunit;

// Shares the static TrayServiceFactory.Create event with the tray tests.
[Collection("tray")]
public class ContainerOpenerTests : IDisposable
{
    // The access key the server hands out is packed: byte 0 names the algorithm, the rest is the media key.
    static readonly byte[] MediaKey = Guid.NewGuid().ToByteArray();
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own temp file, which Dispose
    /// deletes.
    /// </summary>
    readonly string _file = Path.GetTempFileName();

    class Services : IClientServices
    {
        public Func<MediaAccessRequest, MediaAccessInfo> Access;
        /// <summary>
        /// Each gateway call takes the next reply, and Dequeue throws once the queue is empty, so
        /// the replies enqueued bound how many gateway calls can succeed.
        /// </summary>
        public Queue<EnvelopeInfo> Envelopes = new Queue<EnvelopeInfo>();
        public MediaAccessInfo AccessPackage(MediaAccessRequest request) { return Access(request); }
        public EnvelopeInfo Gateway_GetEnvelopeInfo(byte[] env, byte[] key) { return Envelopes.Dequeue(); }
        /// <summary>
        /// Answers every requested note id with a note carrying that id.
        /// </summary>
        public PolicyNote[] GetPolicyNotes(MediaId id, string[] ids) { return Array.ConvertAll(ids, i => new PolicyNote { Id = i }); }
    }

    class Keys : IKeyRetrieval
    {
        /// <summary>
        /// Both the data key and the header key are MediaKey, so Package() writes the container
        /// under that one key.
        /// </summary>
        public Secret GetDataKey(IContainer c, KeyOperation o, EncryptionAlgorithmId a, IStreamInfo s) { return Secret.FromByteArray(MediaKey); }
        public Secret GetHeaderKey(IContainer c, KeyOperation o, EncryptionAlgorithmId a, TransactionHeader t) { return Secret.FromByteArray(MediaKey); }
    }

    static MediaAccessInfo Granted(byte[] key)
    {
        // The array is one byte longer than the key, with the key copied from index 1 on; the
        // first byte stays at its default zero.
        var packed = new byte[key.Length + 1];
        key.CopyTo(packed, 1);
        return new MediaAccessInfo { Key = Secret.FromByteArray(packed) };
    }

    static byte[] Package()
    {
        var c = ContainerFactory.Create();
        c.MediaLabel = "label";
        c.SDXParameters = new SDXParameters { MediaId = Guid.NewGuid(), OrganizationId = Guid.NewGuid(), ServerName = "s" };
        c.KeyRetrieval = new Keys();
        // The package holds a single file, a.txt, whose content is "hello".
        c.Root.CreateFile("a.txt", true).AddStream(null, Encoding.UTF8.GetBytes("hello"), c.DefaultContentsAlgorithm);
        var ms = new MemoryStream();
        c.Write(null, ms, ContainerWriteOptions.Default);
        return ms.ToArray();
    }

    string ReadA(ContainerOpener opener)
    {
        var files = opener.Reader.Files;
        // Reads a.txt through the opener's Reader, which is available only after a successful
        // OpenContainer.
        using (var s = files.OpenFile(files.RootNode.FindChild("a.txt").ToFile()))
            return new StreamReader(s).ReadToEnd();
    }

    static ContainerOpener Opener(Services services)
    {
        return new ContainerOpener(services);
    }

    static MountRequest Request()
    {
        return new MountRequest { Id = new MediaId { MediaGuid = Guid.NewGuid() }, Medium = MountMedium.Switch };
    }

    public void Dispose() { File.Delete(_file); }

    [Fact]
    public void OpensAPackageWithTheKeyTheTrayGives()
    {
        File.WriteAllBytes(_file, Package());
        var opener = Opener(new Services { Access = r => Granted(MediaKey) });
        opener.OpenContainer(_file, Request(), null);
        Assert.Equal("hello", ReadA(opener));
        opener.Reader.Dispose();
    }

    [Fact]
    public void AWrongKeyReportsACorruptPackage()
    {
        File.WriteAllBytes(_file, Package());
        // Sixteen zero bytes unpack to a key that does not match the package, and the expected
        // reason is ContainerCorrupt.
        var opener = Opener(new Services { Access = r => Granted(new byte[16]) });
        var ex = Assert.Throws<ContainerOpenException>(() => opener.OpenContainer(_file, Request(), null));
        Assert.Equal(ContainerOpenFailureReason.ContainerCorrupt, ex.Reason);
    }

    static AccessDeniedException PolicyNoteDenial(params string[] notes)
    {
        // Builds a SOAP client fault with subcodes AccessDenied and then PolicyNoteMustBeAccepted.
        // Its details list the notes that must be accepted.
        var sub = new SoapFaultSubCode(new XmlQualifiedName("AccessDenied"), new SoapFaultSubCode(new XmlQualifiedName("PolicyNoteMustBeAccepted")));
        var soap = new SoapException("denied", SoapException.ClientFaultCode, "", "", null, sub, null);
        return new AccessDeniedException(soap, new CPFaultDetails { RequiredPolicyNotes = notes });
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void PolicyNotesMustBeAcceptedBeforeThePackageOpens(bool accept)
    {
        File.WriteAllBytes(_file, Package());
        var services = new Services();
        // Access is granted only once exactly one policy id has been accepted; any other request
        // is refused with a denial naming note1.
        services.Access = r => r.AcceptedPolicyIds != null && r.AcceptedPolicyIds.Length == 1 ? Granted(MediaKey) : throw PolicyNoteDenial("note1");
        // The handler supplies a TrayStub built over the same services. The event is static, so
        // the handler is removed in finally to keep it out of other tests in the tray collection.
        EventHandler<CreateTrayServiceEventArgs> tray = (s, e) => e.Service = new TrayStub(services);
        TrayServiceFactory.Create += tray;
        try
        {
            var opener = Opener(services);
            string[] shown = null;
            opener.ProcessPolicyNotes += (s, e) =>
            {
                shown = Array.ConvertAll(e.Required, n => n.Id);
                // Accepting fills Accepted. Leaving it unset lets the denial surface as
                // AccessDeniedException.
                if (accept) e.Accepted = shown;
            };
            if (accept)
            {
                opener.OpenContainer(_file, Request(), null);
                Assert.Equal("hello", ReadA(opener));
                opener.Reader.Dispose();
            }
            else
                Assert.Throws<AccessDeniedException>(() => opener.OpenContainer(_file, Request(), null));
            // In both cases the handler was shown exactly note1.
            Assert.Equal(new[] { "note1" }, shown);
        }
        finally
        {
            TrayServiceFactory.Create -= tray;
        }
    }

    static byte[] Envelope(byte[] package, Secret envelopeKey)
    {
        var enveloped = new MemoryStream();
        var processor = new StreamProcessor();
        // Wraps the whole package in an envelope encrypted with envelopeKey under AES-256-CBC.
        processor.Add(new EnvelopeEncryptFilter(new byte[] { 1, 2, 3 }, envelopeKey, EncryptionAlgorithmId.Aes256Cbc));
        processor.Process(null, new MemoryStream(package), enveloped);
        return enveloped.ToArray();
    }

    [Theory]
    [InlineData(EnvelopeStatus.Success)]
    [InlineData(EnvelopeStatus.ScanFailed)]
    public void AnEnvelopedPackageWaitsForTheGatewayScan(EnvelopeStatus result)
    {
        var envelopeKey = Secret.FromRandomBytes(32);
        File.WriteAllBytes(_file, Envelope(Package(), envelopeKey));
        var now = DateTime.UtcNow;
        var services = new Services { Access = r => Granted(MediaKey) };
        // The first gateway reply reports the scan as pending; the second carries the final result
        // and the envelope key.
        services.Envelopes.Enqueue(new EnvelopeInfo { Status = EnvelopeStatus.ScanPending, TimestampUtc = now, RetryAfterUtc = now });
        services.Envelopes.Enqueue(new EnvelopeInfo { Status = result, TimestampUtc = now, EnvelopeKey = envelopeKey.Copy().Unprotect().ToArray() });
        var opener = Opener(services);
        var states = new List<ContainerOpenState>();
        opener.StateChanged += (s, e) => states.Add(e.State);

        if (result == EnvelopeStatus.Success)
        {
            opener.OpenContainer(_file, Request(), null);
            Assert.Equal("hello", ReadA(opener));
        }
        else
            Assert.Equal(result, Assert.Throws<OpenEnvelopeException>(() => opener.OpenContainer(_file, Request(), null)).Status);
        // The same two states are raised for both outcomes, and the empty queue shows that both
        // replies were consumed.
        Assert.Equal(new[] { ContainerOpenState.ConnectingToGateway, ContainerOpenState.GatewayScanning }, states.ToArray());
        Assert.Empty(services.Envelopes);
    }
}
