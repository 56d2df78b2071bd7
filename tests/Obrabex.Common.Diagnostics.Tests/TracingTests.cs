/*
 * Checks how TraceSourceEx takes its switch and listeners from a parent source configured in
 * App.config. It also checks that enum-coded events are formatted from their TraceEventFormat
 * attributes and that the events and options attributes are read. MemoryListener, attached through
 * App.config or added by hand, records each event into one static list, which the tests clear and
 * then compare.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Xunit;

namespace Obrabex.Common.Diagnostics.Tests
{
    /// <summary>
    /// Each attribute gives the event type, the format string, and a number equal to that format's
    /// placeholder count. The enum value becomes the event id, as the expected "|1|" for Opened
    /// shows.
    /// </summary>
    public enum Codes
    {
        [TraceEventFormat(TraceEventType.Information, "Opened {0} in {1} ms", 2)]
        Opened = 1,
        [TraceEventFormat(TraceEventType.Verbose, "Detail {0}", 1)]
        Detail = 2,
        [TraceEventFormat(TraceEventType.Information, "Signed in user[{0}] password[{1}]", 2)]
        SignedIn = 3,
    }

    /// <summary>Collects what the "Obrabex.Tests" source of App.config sends.</summary>
    public class MemoryListener : TraceListener
    {
        /// <summary>
        /// The list is static and shared by every instance, so tests clear it before tracing, and
        /// all access locks on the list itself.
        /// </summary>
        public static readonly List<string> Lines = new List<string>();
        /// <summary>
        /// Write and WriteLine do nothing, so only TraceEvent calls are recorded.
        /// </summary>
        public override void Write(string message) { }
        public override void WriteLine(string message) { }
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // Each entry has the form source|id|message, the shape the tests compare against.
            lock (Lines) Lines.Add(source + "|" + id + "|" + message);
        }
    }

    public class TracingTests
    {
        [Fact]
        public void ChildSourceTakesParentSwitchAndListeners_AndFormatsEvents()
        {
            // The child name has no listener of its own. Its switch and listeners come from the
            // Obrabex.Tests source in App.config, whose level lets Information through but not
            // Verbose.
            var src = TraceSourceEx.Create<Codes>("Obrabex.Tests.Child");
            // TracerWithPrefix writes through the underlying source and puts "[p] " before each
            // formatted message, keeping the event id.
            var tracer = new TracerWithPrefix(src.BaseSource, "[p] ");
            lock (MemoryListener.Lines) MemoryListener.Lines.Clear();

            src.Trace(Codes.Opened, "a.txt", 12);
            src.Trace(Codes.Detail, "dropped: Verbose is below the parent's Information");
            ((ITraceSource)src).LogInformation("plain");
            tracer.Trace(Codes.Opened, "b.txt", 3);

            Assert.True(tracer.IsEnabled);
            Assert.Equal(new[]
            {
                "Obrabex.Tests.Child|1|Opened a.txt in 12 ms",
                "Obrabex.Tests.Child|0|plain",
                "Obrabex.Tests.Child|1|[p] Opened b.txt in 3 ms",
            }, MemoryListener.Lines);
        }

        [Fact]
        public void SourceWithoutParentIsOff()
        {
            // A source with no configured parent traces nothing, so the wrapping tracer reports
            // itself disabled.
            var tracer = new TracerWithPrefix(TraceSourceEx.Create("NoParentHere"), "x");
            Assert.False(tracer.IsEnabled);
            Assert.False(NullTraceSource<Codes>.Nul.IsEnabled(Codes.Opened));
        }

        /// <summary>
        /// A null events attribute logs every id; otherwise an id must fall on a listed value or
        /// inside a listed range. Items may be split by commas or semicolons with spaces, and
        /// ranges may have negative ends, so -5--2 covers -5 to -2 and includes -3.
        /// </summary>
        [Theory]
        [InlineData(null, 12345, true)]
        [InlineData("1-3, 7", 2, true)]
        [InlineData("1-3, 7", 7, true)]
        [InlineData("1-3, 7", 5, false)]
        [InlineData("-5--2;10", -3, true)]
        public void EventsAttributeLimitsLoggedIds(string events, int id, bool logged)
        {
            // SourceLevels.All keeps the level from filtering anything, so only the events
            // attribute decides.
            var ts = new TraceSourceEx("Ranges", SourceLevels.All);
            if (events != null)
                ts.Attributes["events"] = events;
            Assert.Equal(logged, ts.IsEventLogged(id));
        }

        [Fact]
        public void OptionsAttributeIsParsed()
        {
            var ts = new TraceSourceEx("Options", SourceLevels.All);
            // Options are split on semicolons. A key takes its value after "=" or ":", a bare key
            // gets "1", and lookups ignore case, so DEPTH finds depth.
            ts.Attributes["options"] = "stackTrace=false;depth:2;flag";
            Assert.Equal("2", ts.GetOption("DEPTH"));
            Assert.Equal("1", ts.GetOption("flag"));
            Assert.Null(ts.GetOption("missing"));
            // stackTrace=false turns exception stack traces off.
            Assert.False(ts.LogExceptionStacktrace);
        }

        [Fact]
        public void FilterAndMissingArgumentsDoNotThrow()
        {
            var seen = new List<string>();
            // The filter receives a deferred formatter; calling it produces the message text.
            // Returning false drops the event before any listener sees it.
            var ts = new TraceSourceEx("Filtered", SourceLevels.All, (ITraceArgumentConvertor)null, (t, code, fmt) => { seen.Add(fmt()); return false; });
            var rec = new MemoryListener();
            ts.Listeners.Add(rec);
            lock (MemoryListener.Lines) MemoryListener.Lines.Clear();
            // Opened wants two arguments but gets one. The missing one formats as empty, leaving
            // two spaces before "ms", and nothing throws.
            ts.Trace(Codes.Opened, "only-one");
            Assert.Equal(new[] { "Opened only-one in  ms" }, seen);
            Assert.Empty(MemoryListener.Lines);
            Assert.Equal("Opened x in  ms", ts.Format(Codes.Opened, "x"));
        }
    }
}
