/*
 * Exercises the diagnostics library against real loopback endpoints. A UDP socket and a TCP
 * listener receive syslog lines, a named pipe receives forwarded metrics, and temp files receive
 * log and crash-dump output. Where a trace listener is used, its attributes are set before the
 * first event. Its output is then flushed or the listener disposed before the receiving side is
 * read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Obrabex.Common.Diagnostics.Tests
{
    public class SyslogAndMiscTests
    {
        [Fact]
        public void SyslogAndFileListenerSendsUdpAndWritesFile()
        {
            var path = Path.Combine(FileLogTests.NewDir(), "s.log");
            // Binding to port 0 lets the system choose a free port. That port is read back from
            // LocalEndPoint and put into the syslogServer URI.
            using (var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (var l = new SyslogAndFileTraceListener(path, "syslog"))
            {
                // Without a receive timeout, Receive would block forever if no datagram arrived.
                // With it, Receive throws a SocketException after five seconds, so the test fails
                // instead of hanging.
                server.Client.ReceiveTimeout = 5000;
                l.Attributes["syslogServer"] = "udp://127.0.0.1:" + ((IPEndPoint)server.Client.LocalEndPoint).Port;
                l.Attributes["syslogAppName"] = "app";
                // The tab in the message comes out as a space in both the datagram and the file.
                // Priority 12 follows syslog's facility times 8 plus severity: user facility 1
                // times 8, plus warning severity 4.
                l.TraceEvent(new TraceEventCache(), "Src", TraceEventType.Warning, 7, "hello\tsyslog");
                // Pushes buffered file output out, so the later ReadAllText finds the line.
                SharedWriter.FlushAll();

                IPEndPoint from = null;
                var text = Encoding.UTF8.GetString(server.Receive(ref from));
                // The expected datagram has the RFC 5424 layout. It has version 1, a UTC timestamp
                // with milliseconds, the host, the syslogAppName value and a process id. Then come
                // event id 7 as the message id, a nil structured-data dash, and finally source and
                // message.
                Assert.Matches(@"^<12>1 \d{4}-\d\d-\d\dT\d\d:\d\d:\d\d\.\d{3}Z \S+ app \d+ 7 - Src: hello syslog$", text);
                Assert.Contains("hello syslog", File.ReadAllText(path));
            }
        }

        [Fact]
        public void SyslogOverTcpIsNewlineFramedWithRfc3164Header()
        {
            // Port 0 again lets the system choose, and the listener's syslogServer URI is built
            // from the port it got.
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            try
            {
                var l = new SyslogTraceListener(TextWriter.Null, null, "tcp");
                l.Attributes["syslogServer"] = "tcp://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port;
                l.Attributes["syslogFormat"] = "rfc3164";
                l.Attributes["syslogAppName"] = "app";
                // The newline inside the message must not break newline framing. The expected
                // frame carries it as a carriage return and ends with a single newline.
                l.TraceEvent(new TraceEventCache(), "Src", TraceEventType.Error, 1, "a\nb");
                // AcceptTcpClient blocks until the listener has connected, so that connection has
                // to exist before Dispose is called below.
                using (var client = server.AcceptTcpClient())
                {
                    client.ReceiveTimeout = 5000;
                    // ReadToEnd returns only once the sending side closes the connection, so the
                    // listener is disposed before reading. The five-second receive timeout stops a
                    // hang if the connection stays open.
                    l.Dispose();
                    var text = new StreamReader(client.GetStream()).ReadToEnd();
                    // This is the RFC 3164 layout. It starts with priority 11 (user facility 8
                    // plus error severity 3) and a month-day-time stamp whose day is padded with a
                    // space. Then come host, app[pid]: and the text.
                    Assert.Matches(@"^<11>[A-Z][a-z]{2} [ \d]\d \d\d:\d\d:\d\d \S+ app\[\d+\]: Src: a\rb\n$", text);
                }
            }
            finally
            {
                // Stopping in finally frees the port even when an assertion fails.
                server.Stop();
            }
        }

        [Fact]
        public void PoolRejectsUnknownScheme()
        {
            // An ftp URI is not a scheme the pool accepts, so construction itself throws
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new SyslogConnectionPool(new SyslogConfiguration { Server = new Uri("ftp://127.0.0.1") }));
        }

        [Fact]
        public void MetricsAreForwardedOverAPipe()
        {
            // A GUID in the pipe name keeps repeated or concurrent runs from colliding.
            var name = "obx-metrics-" + Guid.NewGuid().ToString("n");
            using (var server = new NamedPipeServerStream(name, PipeDirection.In))
            using (var fwd = new MetricForwarderRemote("test"))
            {
                // The wait is started before Connect, so the server side is already accepting when
                // the forwarder opens the pipe.
                var accepted = server.WaitForConnectionAsync();
                fwd.Connect(new Uri("pipe://./" + name), TimeSpan.FromSeconds(-1), TimeSpan.FromSeconds(5));
                Assert.True(accepted.Wait(5000));
                fwd.Increment("db", "q/1", 2);
                fwd.Increment("db", "q/1", 3);
                fwd.Set("db", "size", 9);
                // Increments to the same instance and URI are summed, 2 plus 3 giving 5. The three
                // calls therefore yield two measurements, and ForwardNow reports that count.
                Assert.Equal(2, fwd.ForwardNow());

                // Parse reads one snapshot back from the server end of the pipe. Sorting the
                // formatted lines makes the check independent of send order.
                var snapshot = MetricForwarderRemote.Parse(server);
                Assert.Equal("test", snapshot.Source);
                Assert.Equal(new[] { "db q/1 5", "db size 9" },
                    snapshot.Measurements.Select(m => m.Instance + " " + m.Uri + " " + m.Value).OrderBy(x => x).ToArray());
            }
        }

        [Fact]
        public void ExceptionTextJoinsTheInnerChain()
        {
            var ex = new InvalidOperationException("outer", new TimeoutException("inner"));
            // The short form is the outer type name and message, followed by each inner message
            // after " => ".
            Assert.Equal("InvalidOperationException : outer => inner", SquareTraceConvertor.FormatException(ex, false));
            var dump = ExceptionDumper.Dump("ctx", ex);
            Assert.StartsWith("ctx" + Environment.NewLine + "Type: System.InvalidOperationException", dump);
            Assert.Contains("InnerException : inner", dump);
        }

        [Fact]
        public void SwitchApplicationLoggerWritesUnhandledExceptionDump()
        {
            // The GUID-based name makes the temp-file pattern match only this run's dump, so
            // Assert.Single ignores leftovers.
            var name = "obx" + Guid.NewGuid().ToString("n");
            var logger = new SwitchApplicationLogger(name);
            // The handler is called directly with a constructed event rather than by crashing the
            // process. It writes the dump to the temp path, with the logger name and -Unhandled-
            // in the file name.
            logger.CurrentDomain_UnhandledException(this, new UnhandledExceptionEventArgs(new Exception("fatal one"), true));
            var file = Assert.Single(Directory.GetFiles(Path.GetTempPath(), name + "-Unhandled-*.log"));
            Assert.Contains("Message: fatal one", File.ReadAllText(file));
            // The dump lands in the shared temp directory rather than a test directory, so it is
            // removed here.
            File.Delete(file);
        }
    }
}
