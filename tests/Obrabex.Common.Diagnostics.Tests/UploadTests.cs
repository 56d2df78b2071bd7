/*
 * Checks the cache-then-upload listeners for logz and Splunk against a local HTTP server. An event
 * is written to a cache file and FlushAndUploadAll posts it. The file is removed on success, or
 * kept with .#1. in its name on failure. The nested Server answers every request with one fixed
 * status and records each request's Authorization header and body. The tests share one xUnit
 * collection, so they run one after another.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace Obrabex.Common.Diagnostics.Tests
{
    [Collection("upload")]
    public class UploadTests
    {
        /// <summary>Answers each request with the given status and records "Authorization\nbody".</summary>
        internal sealed class Server : IDisposable
        {
            private readonly HttpListener _http = new HttpListener();
            /// <summary>
            /// Appended from listener callback threads and read by the test, so every addition
            /// takes a lock on the list.
            /// </summary>
            public readonly List<string> Requests = new List<string>();
            public readonly string Url;

            public Server(int status)
            {
                // Binding a TcpListener to port 0 finds a free port, which is released again so
                // that HttpListener can take it.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                Url = "http://127.0.0.1:" + port + "/";
                _http.Prefixes.Add(Url);
                _http.Start();
                // The status to answer with travels as the async state, so each callback can read
                // it and pass it on.
                _http.BeginGetContext(onRequest, status);
            }

            private void onRequest(IAsyncResult ar)
            {
                // Errors are swallowed here, including the one EndGetContext raises after Dispose
                // has closed the listener.
                try
                {
                    var ctx = _http.EndGetContext(ar);
                    // The next accept is armed before this request is handled, so a following
                    // request is not missed.
                    _http.BeginGetContext(onRequest, ar.AsyncState);
                    using (var r = new StreamReader(ctx.Request.InputStream))
                        lock (Requests) Requests.Add(ctx.Request.Headers["Authorization"] + "\n" + r.ReadToEnd());
                    // The status comes from the async state: 200 in the success tests, 500 to make
                    // the upload fail.
                    ctx.Response.StatusCode = (int)ar.AsyncState;
                    // Turning off keep-alive closes the connection after each response.
                    ctx.Response.KeepAlive = false;
                    ctx.Response.Close();
                }
                catch { }
            }

            public void Dispose() => _http.Close();
        }

        static UploadTests() => WebRequest.DefaultWebProxy = null;

        /// <summary>
        /// Both listeners cache under dir/c. logz takes its token as a query parameter on the URL.
        /// Splunk takes it as a separate attribute, which is sent in the Authorization header.
        /// </summary>
        private static FileCacheTraceListener create(string kind, string dir, string url)
        {
            FileCacheTraceListener l;
            if (kind == "logz")
            {
                l = new LogzIoTraceListener(Path.Combine(dir, "c"), "logz");
                l.Attributes["logzListener"] = url + "?token=t";
            }
            else
            {
                l = new SplunkTraceListener(Path.Combine(dir, "c"), "splunk");
                l.Attributes["splunkListener"] = url;
                l.Attributes["splunkToken"] = "tok";
            }
            l.Attributes["cacheRetryPeriods"] = "00:10:00";
            return l;
        }

        /// <summary>
        /// Each request is recorded as Authorization, newline, body. logz sends no Authorization,
        /// so its record starts with the newline, while Splunk's starts with "Splunk tok".
        /// </summary>
        [Theory]
        [InlineData("logz", "\n{\"@timestamp\":\"")]
        [InlineData("splunk", "Splunk tok\n{\"time\":\"")]
        public void CachedEventsAreUploaded(string kind, string expectedStart)
        {
            var dir = FileLogTests.NewDir();
            using (var server = new Server(200))
            using (var l = create(kind, dir, server.Url))
            {
                l.TraceEvent(new TraceEventCache(), "Src", TraceEventType.Error, 42, "boom \"quoted\"");
                // The call must report success within the 20-second limit.
                Assert.True(FileCacheTraceListener.FlushAndUploadAll(TimeSpan.FromSeconds(20)));

                var request = Assert.Single(server.Requests);
                Assert.StartsWith(expectedStart, request);
                // The quotes in the message arrive JSON-escaped in the body.
                Assert.Contains("\"message\":\"boom \\\"quoted\\\"\"", request);
                // A successful upload leaves no cache file behind.
                Assert.Empty(Directory.GetFiles(dir));
            }
        }

        [Fact]
        public void FailedUploadKeepsTheFileForRetry()
        {
            var dir = FileLogTests.NewDir();
            using (var server = new Server(500))
            using (var l = create("logz", dir, server.Url))
            {
                l.TraceEvent(new TraceEventCache(), "Src", TraceEventType.Error, 1, "kept");
                // The result is not checked here, since the server's 500 makes the upload fail.
                FileCacheTraceListener.FlushAndUploadAll(TimeSpan.FromSeconds(20));

                Assert.Single(server.Requests);
                var file = Assert.Single(Directory.GetFiles(dir));
                // The kept file's name carries .#1. after the one failed attempt, and the file
                // still holds the event.
                Assert.Contains(".#1.", Path.GetFileName(file));
                Assert.Contains("\"message\":\"kept\"", File.ReadAllText(file));
            }
        }

        [Fact]
        public void MissingListenerUrlThrowsOnFirstEvent()
        {
            // Without splunkListener the listener is built without error; the failure comes on the
            // first event.
            using (var l = new SplunkTraceListener(Path.Combine(FileLogTests.NewDir(), "c"), "s"))
                Assert.Throws<InvalidOperationException>(() => l.TraceEvent(new TraceEventCache(), "S", TraceEventType.Error, 1, "x"));
        }

        [Fact]
        public void CacheAttributesAreAcceptedFromConfiguration()
        {
            // Reads a listener configured in App.config. System.Diagnostics throws for config
            // attributes a listener does not declare as supported, so reading these values shows
            // the cache attributes are accepted.
            var l = (LogzIoTraceListener)new TraceSource("Obrabex.Cache").Listeners["logz"];
            Assert.Equal("2", l.Attributes["cacheParallel"]);
            Assert.Equal("500", l.Attributes["cacheShutdownFinalDelay"]);
        }
    }
}
