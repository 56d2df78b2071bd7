/*
 * Checks the trace factory registered by AddDiagnostics. The tests cover which listeners a source
 * gets, that sources are shared per event-id type, how the switch level comes from registry
 * values, that analytics sources are cached by name, and that ITimedTrace emits start, error and
 * end events. Each test builds its own container. The registry test holds HkcuLock and clears the
 * values it wrote, even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autofac;
using Microsoft.Win32;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Diagnostics.Extensions.DependencyInjection;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.Registrar.Extensions.DependencyInjection;
using Xunit;

namespace Obrabex.Libraries.Diagnostics.Tests
{
    public enum TestIds
    {
        /// <summary>
        /// The captured id 1 comes from the enum value, and the format turns Trace(Hello, "world")
        /// into "Hello world".
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Hello {0}", 1)]
        Hello = 1,
    }

    public enum OtherIds
    {
        /// <summary>
        /// Has no format attribute; it serves only as the event-id type for analytics sources.
        /// </summary>
        Other = 2,
    }

    /// <summary>Collects the events of the sources App.config gives it to.</summary>
    public class CaptureListener : TraceListener
    {
        public readonly List<string> Lines = new List<string>();
        public override void Write(string message) { }
        public override void WriteLine(string message) { }
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            // Locking Lines serializes concurrent TraceEvent calls.
            lock (Lines) Lines.Add(id + "|" + message);
        }
    }

    public class DiagnosticsTests
    {
        private static IContainer Build() =>
            new ContainerBuilder().AddRegistrar().AddDiagnostics().Build();

        /// <summary>
        /// The cast exposes Listeners and Switch for the assertions; it throws if the factory
        /// returns another type.
        /// </summary>
        private static TraceSourceEx<T> Create<T>(IContainer c, string name) where T : struct =>
            (TraceSourceEx<T>)c.Resolve<ITraceFactory>().Create<T>(name);

        [Fact]
        public void Create_GivesSharedSourceWithThePrimaryListeners()
        {
            using var c = Build();
            var source = Create<TestIds>(c, "Obrabex.Tests.One");
            var names = source.Listeners.Cast<TraceListener>().Select(l => l.Name).ToList();

            // "$Hidden" is not in the machine's LoggingListeners, "$TextLogger" is by default.
            Assert.Contains("shared", names);
            Assert.Contains("$TextLogger", names);
            Assert.DoesNotContain("$Hidden", names);
            // A second name returns the same instance, so one source serves every name of the same
            // event-id type.
            Assert.Same(source, Create<TestIds>(c, "Obrabex.Tests.Two"));
            Assert.Same(NullTraceSource<TestIds>.Nul, c.Resolve<ITraceFactory>().Create<TestIds>(""));

            // Listeners is indexed by name; "shared" is the CaptureListener instance given to the
            // source.
            var shared = (CaptureListener)source.Listeners["shared"];
            source.Trace(TestIds.Hello, "world");
            Assert.Contains("1|Hello world", shared.Lines);
            // The same listener instance is also in the global Trace.Listeners.
            Assert.Contains(shared, Trace.Listeners.Cast<TraceListener>());
        }

        /// <summary>
        /// The user hive's value wins when set, the machine hive's is used next, and Verbose
        /// applies when neither exists.
        /// </summary>
        [Theory]
        [InlineData(1, 3, SourceLevels.Error)]
        [InlineData(null, 2, SourceLevels.Warning)]
        [InlineData(null, null, SourceLevels.Verbose)]
        public void Create_TakesLevelFromUserThenMachineThenVerbose(int? user, int? machine, SourceLevels expected)
        {
            const string path = @"Software\Obrabex\Switch";
            // The lock is held for the whole test, and the finally block deletes both values so
            // later tests see the default.
            using var hkcu = new HkcuLock();
            try
            {
                SetLevel(Registry.CurrentUser, path, user);
                SetLevel(Registry.LocalMachine, path, machine);
                using var c = Build();
                Assert.Equal(expected, Create<TestIds>(c, "Obrabex.Tests.Level").Switch.Level);
            }
            finally
            {
                SetLevel(Registry.CurrentUser, path, null);
                SetLevel(Registry.LocalMachine, path, null);
            }
        }

        private static void SetLevel(RegistryKey hive, string path, int? level)
        {
            // CreateSubKey opens the key or creates it; DeleteValue with false does not throw when
            // the value is already missing.
            using var key = hive.CreateSubKey(path);
            if (level.HasValue) key.SetValue("LoggingLevel", level.Value, RegistryValueKind.DWord);
            else key.DeleteValue("LoggingLevel", false);
        }

        [Fact]
        public void CreateAnalytics_IsCachedPerNameAndTakesTheLastLevel()
        {
            using var c = Build();
            var factory = c.Resolve<ITraceFactory>();
            var a = factory.CreateAnalytics<OtherIds>("Obrabex.Analytics.A", SourceLevels.Error);
            var b = factory.CreateAnalytics<OtherIds>("Obrabex.Analytics.B", SourceLevels.Error);
            // Asking again for name A returns the cached instance and applies the newer level to
            // its switch.
            var again = (TraceSourceEx<OtherIds>)factory.CreateAnalytics<OtherIds>("Obrabex.Analytics.A", SourceLevels.Warning);

            Assert.NotSame(a, b);
            Assert.Same(a, again);
            Assert.Equal(SourceLevels.Warning, again.Switch.Level);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TimedTrace_LogsStartErrorAndEnd(bool throws)
        {
            using var c = Build();
            var shared = (CaptureListener)Create<TestIds>(c, "Obrabex.Tests.Timed").Listeners["shared"];
            var timed = c.Resolve<ITimedTrace>();
            Guid id = Guid.Empty;
            // Clearing drops events that earlier sources wrote to the shared listener.
            shared.Lines.Clear();

            // When throws is true, Trace rethrows the action's exception; otherwise it swallows it
            // and returns the id, which is expected in the end event.
            var run = new Action(() => id = timed.Trace(() => throw new InvalidOperationException("boom"), throws));
            if (throws) Assert.Throws<InvalidOperationException>(run);
            else run();

            // Lines are filtered by id prefix because the shared listener also receives other
            // sources' events; the order must be start (60550), error (60552), end (60551).
            var lines = shared.Lines.Where(l => l.StartsWith("6055")).ToList();
            Assert.Equal(new[] { "60550", "60552", "60551" }, lines.Select(l => l.Substring(0, 5)));
            Assert.Contains("boom", lines[1]);
            if (!throws) Assert.Contains(id.ToString(), lines[2]);
        }
    }
}
