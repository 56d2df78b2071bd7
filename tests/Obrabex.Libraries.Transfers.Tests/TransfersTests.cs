/*
 * These tests upload a temporary file of 300 KiB of seeded random bytes to a loopback UploadServer
 * through a ConnectionFactory. They then compare what the server received with the file, and check
 * the progress calls and trace events the upload produced. The factory's trace source writes to
 * Recorder, so each trace event lands in _traced as its id followed by its message. Dispose stops
 * the server and deletes the temporary file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Transfers;
using Obrabex.Libraries.Transfers.Logging;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Libraries.Transfers.Tests;
using Xunit;

public sealed class TransfersTests : IDisposable
{
    private readonly UploadServer _server = new UploadServer();
    private readonly string _file = Path.GetTempFileName();
    private readonly byte[] _data = new byte[300 * 1024];
    private readonly List<string> _traced = new List<string>();
    private readonly IConnectionFactory _factory;

    public TransfersTests()
    {
        // A fixed seed gives the same file contents on every run.
        new Random(7).NextBytes(_data);
        File.WriteAllBytes(_file, _data);
        var source = new TraceSourceEx("transfers", System.Diagnostics.SourceLevels.All);
        source.Listeners.Add(new Recorder(_traced));
        _factory = new ConnectionFactory(new TraceSourceEx<TraceEventIds>(source));
    }

    public void Dispose()
    {
        _server.Dispose();
        File.Delete(_file);
    }

    /// <summary>
    /// Keeps only trace events, as "id message"; plain Write and WriteLine output is dropped.
    /// </summary>
    private sealed class Recorder : System.Diagnostics.TraceListener
    {
        private readonly List<string> _lines;
        public Recorder(List<string> lines) => _lines = lines;
        public override void Write(string message) { }
        public override void WriteLine(string message) { }
        public override void TraceEvent(System.Diagnostics.TraceEventCache c, string source, System.Diagnostics.TraceEventType t, int id, string format, params object[] args) => _lines.Add(id + " " + string.Format(format, args));
        public override void TraceEvent(System.Diagnostics.TraceEventCache c, string source, System.Diagnostics.TraceEventType t, int id, string message) => _lines.Add(id + " " + message);
    }

    /// <summary>Records each progress call; asks to stop at the given call.</summary>
    private sealed class Progress : ITransferProgress
    {
        /// <summary>
        /// One entry per call; the start offset is not kept.
        /// </summary>
        public readonly List<(State State, long Total, long Done, int Part)> Calls = new List<(State, long, long, int)>();
        /// <summary>
        /// With the default, the count never reaches it, so the upload is never asked to stop.
        /// </summary>
        public int CancelAt = int.MaxValue;

        public bool ShouldCancel(State currentState, long totalSize, long done, long startOffset, int partIndex)
        {
            Calls.Add((currentState, totalSize, done, partIndex));
            // With CancelAt = 2, the first call (Started) returns false and the second returns
            // true.
            return Calls.Count >= CancelAt;
        }
    }

    /// <summary>
    /// Leaving method null leaves HttpMethod unset; the cancel test expects PUT in that case.
    /// </summary>
    private UploadLocation Location(string uri, string method = null) =>
        new UploadLocation { Server = new ServerLocation { Uri = new Uri(uri) }, HttpMethod = method };

    [Fact]
    public void HttpUpload_SendsTheFileUnderItsNameWithTheLocationsMethod_ReportingProgress()
    {
        var progress = new Progress();

        _factory.Create(Location(_server.Url + "drop/", "POST")).Upload(new TransferInfo { SourceFile = _file, DestinationName = "Q3 figures.switch" }, progress);

        var request = _server.Received.Single();
        // The server unescapes the path, so the space in the destination name compares as a space.
        // Complete means the body was read in full and matched its Content-Length.
        Assert.Equal(("POST", "/drop/Q3 figures.switch", true), (request.Method, request.Path, request.Complete));
        Assert.Equal(_data, request.Body);
        // Progress starts with Started at zero done, passes through at least one Processing call
        // partway, and ends with Complete at the full size, all in part 0.
        Assert.Equal((State.Started, _data.Length, 0L, 0), progress.Calls.First());
        Assert.Contains(progress.Calls, c => c.State == State.Processing && c.Done > 0 && c.Done < _data.Length);
        Assert.Equal((State.Complete, _data.Length, (long)_data.Length, 0), progress.Calls.Last());
        Assert.Contains(_traced, t => t.StartsWith("61001 ") && t.Contains(_server.Url));
    }

    [Fact]
    public void CancelledUpload_StopsSendingAndNeverCompletes()
    {
        var progress = new Progress { CancelAt = 2 };

        // No method is given, and progress asks to stop at its second call.
        _factory.Create(Location(_server.Url)).Upload(new TransferInfo { SourceFile = _file, DestinationName = "big.switch" }, progress);

        Assert.Equal(new[] { State.Started, State.Processing }, progress.Calls.Select(c => c.State).ToArray());
        // The server thread may record the request after Upload has returned, so the test waits
        // for it.
        _server.WaitFor(1);
        var request = _server.Received.Single();
        Assert.Equal("PUT", request.Method);
        Assert.False(request.Complete);
        Assert.True(request.Body.Length < _data.Length);
    }

    [Fact]
    public void Errors_ServerRefusal_AndAnUnsupportedProtocol()
    {
        // The server now answers every request with 500, which the upload turns into a
        // WebException.
        _server.Status = 500;
        Assert.Throws<WebException>(() => _factory.Create(Location(_server.Url)).Upload(new TransferInfo { SourceFile = _file, DestinationName = "x" }, new Progress()));

        // A multipart location is refused as sftp is: nothing gives a part's address.
        Assert.Throws<NotSupportedException>(() => _factory.Create(Location("multipart://127.0.0.1/m")));
    }
}
