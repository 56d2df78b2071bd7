/*
 * Checks Core's dependency-injection registration and its trace extensions. Builder supplies the
 * Registrar and Diagnostics registrations. Source also adds Core, resolves Core's trace source,
 * raises it to Verbose and attaches a CaptureListener. TraceException and TraceFault output can
 * then be compared line by line as "id|message". The level and the listener are set before
 * anything is traced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Autofac;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core.Extensions.DependencyInjection;
using Obrabex.Libraries.Core.Extensions.Logging;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.Core.Logging;
using Obrabex.Libraries.Diagnostics;
using Obrabex.Libraries.Diagnostics.Extensions.DependencyInjection;
using Obrabex.Libraries.Registrar.Extensions.DependencyInjection;
using Xunit;

namespace Obrabex.Libraries.Core.Tests
{
    /// <summary>
    /// Only TraceEvent records anything; Write and WriteLine do nothing, so Lines holds just the
    /// event id and the formatted message.
    /// </summary>
    public class CaptureListener : TraceListener
    {
        public readonly List<string> Lines = new List<string>();
        public override void Write(string message) { }
        public override void WriteLine(string message) { }
        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message) =>
            Lines.Add(id + "|" + message);
    }

    public class TestFault : Fault
    {
        public TestFault(uint code, string problem, Maybe<Fault> inner)
            : base(code, problem, FaultSource.Create("Caller", "File.cs", 7), inner)
        {
        }
    }

    public class CoreTests
    {
        private static ContainerBuilder Builder() => new ContainerBuilder().AddRegistrar().AddDiagnostics();

        private static (ITraceSource<CoreEventIds>, CaptureListener) Source()
        {
            var c = Builder().AddCore().Build();
            // The cast gives access to Switch and Listeners; it throws if the registered
            // implementation is a different type.
            var source = (TraceSourceEx<CoreEventIds>)c.Resolve<ITraceSource<CoreEventIds>>();
            var capture = new CaptureListener();
            // Verbose lets events of every level through the switch.
            source.Switch.Level = SourceLevels.Verbose;
            source.Listeners.Add(capture);
            return (source, capture);
        }

        [Fact]
        public void AddCore_RegistersOneSharedCoreSourceThroughTheFactory()
        {
            using var c = Builder().AddCore().Build();
            var source = c.Resolve<ITraceSource<CoreEventIds>>();

            Assert.Equal("Obrabex.Libraries.Core", source.Name);
            // Two resolves return one instance, so the source is registered as a single shared
            // instance.
            Assert.Same(source, c.Resolve<ITraceSource<CoreEventIds>>());
        }

        [Fact]
        public void ScanAssemblies_RegistersCoreTraceSource()
        {
            var builder = Builder();
            // Scanning alone must find Core's registration; AddCore is not called here.
            DependencyLoader.ScanAssemblies(builder);
            using var c = builder.Build();

            Assert.Equal("Obrabex.Libraries.Core", c.Resolve<ITraceSource<CoreEventIds>>().Name);
        }

        [Fact]
        public void TraceException_TracesTheChainOuterFirst()
        {
            var (source, capture) = Source();
            // Expected order is the outer exception first, then its inner exception, each as its
            // own event.
            source.TraceException(new InvalidOperationException("outer", new ArgumentException("inner")));

            Assert.Equal(new[]
            {
                "62002|Caught exception of type=[InvalidOperationException] with message=[outer]",
                "62002|Caught exception of type=[ArgumentException] with message=[inner]",
            }, capture.Lines);
        }

        [Fact]
        public void TraceFault_TracesTheFaultThenItsInnerFaults()
        {
            var (source, capture) = Source();
            // The code 0xAB appears in the trace as 0x000000AB, padded to eight hex digits.
            var fault = new TestFault(0xAB, "outer", new TestFault(0xE0000001, "inner", Maybe<Fault>.None()));
            source.TraceFault(fault);

            Assert.Equal(new[]
            {
                "62001|Fault with code=[0x000000AB] and problem=[outer] occurred in method=[Caller] of file=[File.cs (line=7)]",
                "62001|Fault with code=[0xE0000001] and problem=[inner] occurred in method=[Caller] of file=[File.cs (line=7)]",
            }, capture.Lines);
        }
    }
}
