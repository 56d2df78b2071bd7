/*
 * Checks the diagnostics file logging: two listeners sharing one file, LogReader parsing, source
 * filters and time ranges, a daily rolling file name, ReadableTraceListener's extra options,
 * console redaction and byte positions after a BOM. NewDir gives each test its own folder under
 * the temp path.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Obrabex.Common.Diagnostics.Tests
{
    public class FileLogTests
    {
        internal static string NewDir()
        {
            var dir = Path.Combine(Path.GetTempPath(), "obx-diag-" + Guid.NewGuid().ToString("n"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void TwoListenersShareOneFile_AndLogReaderReadsItBack()
        {
            var path = Path.Combine(NewDir(), "app.log");
            // Both listeners name the same path, so their events land in one file in order.
            // FlushAll runs while both are still open.
            using (var a = new SharedReadableTraceListener(path, "a") { TraceOutputOptions = TraceOptions.DateTime })
            using (var b = new SharedReadableTraceListener(path, "b") { TraceOutputOptions = TraceOptions.DateTime })
            {
                a.TraceEvent(new TraceEventCache(), "SrcA", TraceEventType.Warning, 5, "first\tline");
                b.TraceEvent(new TraceEventCache(), "SrcB", TraceEventType.Information, 6, "second");
                SharedWriter.FlushAll();
            }

            var events = LogReader.ParseFile(path).ToList();
            Assert.Equal(new[] { "SrcA", "SrcB" }, events.Select(e => e.Source));
            Assert.Equal(new[] { TraceEventType.Warning, TraceEventType.Information }, events.Select(e => e.EventType).ToArray());
            Assert.Equal(new[] { 5, 6 }, events.Select(e => e.EventNo));
            // The tab inside "first\tline" reads back as a space.
            Assert.Equal("first line", events[0].Message.Trim());

            // "!*A" excludes sources ending in A, which leaves SrcB.
            var filter = new LogEventFilter { SourceWildcard = "!*A" };
            Assert.Equal(new[] { "SrcB" }, events.Where(filter.IsMatch).Select(e => e.Source));
            using (var reader = LogReader.CreateFromFile(path))
            {
                var range = reader.GetRange(CancellationToken.None);
                Assert.True(events.All(e => range.IsInRange(e.TimeUtc)));
            }
        }

        [Fact]
        public void DailyTemplateRollsOverToANewFile()
        {
            var dir = NewDir();
            // The "{newlog:daily}" prefix and the {time:yyyyMMdd} part drive rollover. Init with a
            // time picks the file, so one minute later keeps it and one day later opens a new file
            // named by the local date.
            using (var w = new SharedWriter("{newlog:daily}" + Path.Combine(dir, "log-{time:yyyyMMdd}.txt"), SharedWriterOptions.None))
            {
                var day1 = new DateTime(2024, 3, 10, 10, 0, 0, DateTimeKind.Utc);
                w.Init(day1);
                var first = w.CurrentFileStream.Name;
                w.Init(day1.AddMinutes(1));
                Assert.Equal(first, w.CurrentFileStream.Name);
                w.Init(day1.AddDays(1));
                Assert.NotEqual(first, w.CurrentFileStream.Name);
                Assert.EndsWith("log-" + day1.AddDays(1).ToLocalTime().ToString("yyyyMMdd") + ".txt", w.CurrentFileStream.Name);
            }
        }

        [Fact]
        public void RequestIdAndSingleLineOptions()
        {
            var sw = new StringWriter();
            var l = new ReadableTraceListener(sw, "r");
            l.Attributes["extraOptions"] = "RequestId, SingleLine, Source";
            // The request id exists only inside the using, and the later line's RID is 16 spaces,
            // keeping the column width. SingleLine turns "a\nb" into "a b", so there are two lines
            // in all.
            using (new LogicalFlow(LogicalFlowRequest.FromName("req-1")))
                l.TraceEvent(new TraceEventCache(), "S", TraceEventType.Information, 1, "a\nb");
            l.TraceEvent(new TraceEventCache(), "S", TraceEventType.Information, 1, "after");
            l.Flush();

            var lines = sw.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("RID=req-1 ", lines[0]);
            Assert.EndsWith("a b", lines[0]);
            Assert.StartsWith("RID=" + new string(' ', 16) + "\tSrc=S", lines[1]);
            // Disposing the flow leaves no LogicalFlowRequest behind.
            Assert.Null(LogicalFlow.LastOrDefault<LogicalFlowRequest>());
        }

        [Fact]
        public void ConsoleCopyOfAnEventIsRedacted()
        {
            var ts = new TraceSourceEx("Redacted", SourceLevels.All);
            var written = new StringWriter();
            var l = new ReadableTraceListener(written, "r");
            l.Attributes["extraOptions"] = "OutputConsole";
            l.Attributes["redactPattern"] = "password";
            // OutputConsole copies each event to Console.Out, and redactPattern masks the value
            // after "password" as "-#-" in both copies. Console.Out is restored in finally so that
            // later tests write to the real output.
            ts.Listeners.Add(l);
            var console = new StringWriter();
            var stdout = Console.Out;
            Console.SetOut(console);
            try { ts.Trace(Codes.SignedIn, "bob", "hunter2"); }
            finally { Console.SetOut(stdout); }
            l.Flush();

            Assert.Contains("user[bob] password[-#-]", written.ToString());
            Assert.Contains("user[bob] password[-#-]", console.ToString());
            Assert.DoesNotContain("hunter2", console.ToString());
        }

        [Fact]
        public void ReadBackEventKeepsPidColumnAndByteOffsetAfterBom()
        {
            var path = Path.Combine(NewDir(), "bom.log");
            var line = "2024-03-10T12:00:00.1234567Z\tPID=00000abc\tTID=7\tSrc=S\tone\n";
            // UTF8Encoding(true) writes a 3-byte BOM before the two copies of the line.
            File.WriteAllText(path, line + line, new System.Text.UTF8Encoding(true));

            var ev = LogReader.ParseFile(path, new[] { "*" }).First();
            // Formatting with ProcessId and ThreadId keeps the PID text as it was read.
            var text = ev.ToString(LogEvent.ToFields(TraceOptions.ProcessId | TraceOptions.ThreadId, ReadableTraceOutputOptions.None), null);
            Assert.StartsWith("PID=00000abc\tTID=7 ", text);
            using (var reader = LogReader.CreateFromFile(path))
            {
                reader.ReadLine();
                // After one ReadLine the position is the 3 BOM bytes plus the line's length, which
                // counts bytes because the line is ASCII.
                Assert.Equal(3 + line.Length, reader.Position);
            }
        }

        [Fact]
        public void UnknownExtraOptionThrows()
        {
            var l = new ReadableTraceListener(new StringWriter(), "r");
            l.Attributes["extraOptions"] = "Source, NoSuchOption";
            // Setting the attribute does not throw; the unknown name fails only when ExtraOptions
            // is read.
            Assert.Throws<ArgumentException>(() => l.ExtraOptions);
        }
    }
}
