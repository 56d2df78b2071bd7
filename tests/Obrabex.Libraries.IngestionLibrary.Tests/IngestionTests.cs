/*
 * Tests for RbpLoader's background loop and for how RbpServerTask forwards ingested mail. The
 * Processor fake counts calls atomically, records the thread priority it ran at, and returns a
 * result chosen by call number. The Server fake keeps the last batch it received, and the Tracer
 * fake stores each trace as its code followed by the arguments. The loader tests end the loop
 * through a shared ManualResetEventSlim and then join the returned thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Libraries.Diagnostics;
using Obrabex.Libraries.IngestionLibrary;
using Obrabex.Libraries.IngestionLibrary.Contract;
using Obrabex.Libraries.IngestionLibrary.Logging;
using Obrabex.Libraries.IngestionLibrary.Models;
using Xunit;

public class IngestionTests
{
    private sealed class Processor : IIngestionProcessor
    {
        /// <summary>
        /// The delegate receives the 1-based call number from Interlocked.Increment. By default
        /// every run succeeds.
        /// </summary>
        public Func<int, bool> Result = _ => true;
        public int Calls;
        public ThreadPriority Priority;
        public readonly List<IHandleIngestionProcessEvent> Handlers = new List<IHandleIngestionProcessEvent>();
        /// <summary>
        /// The priority is read inside the call, so it is the priority of the thread the loader
        /// runs on.
        /// </summary>
        public bool StartIngestingFrom() { Priority = Thread.CurrentThread.Priority; return Result(Interlocked.Increment(ref Calls)); }
        public void AcceptIngestionEvents(IHandleIngestionEvents ingestionEvents) { }
        public void AcceptIngestionProcessEvents(IHandleIngestionProcessEvent processEvents) => Handlers.Add(processEvents);
    }

    private sealed class Server : IRbpServer
    {
        public List<IngestedMail> Sent;
        public Task<bool> SendRbpMessage(IEnumerable<IngestedMail> items) { Sent = items.ToList(); return Task.FromResult(true); }
    }

    private sealed class Tracer : ITraceWrapper
    {
        public readonly List<object[]> Calls = new List<object[]>();
        /// <summary>
        /// Flattening the code and arguments into one array lets a test compare a whole trace, such
        /// as {IngestSentToServer, 2}.
        /// </summary>
        public void Trace<T>(T code, params object[] arguments) where T : struct => Calls.Add(new object[] { code }.Concat(arguments).ToArray());
    }

    /// <summary>
    /// Only the message id varies. All other constructor values are fixed, and the sent time is
    /// now.
    /// </summary>
    private static IngestedMail Mail(string id) =>
        new IngestedMail("ci", id, "e", DateTime.UtcNow, new IngestedRecipient("n", "a@b"), null, "s", false, null, null, null, null, null);

    [Fact]
    public void Loader_RunsProcessorOnLowPriorityThreadUntilStopped()
    {
        var processor = new Processor();
        var stop = new ManualResetEventSlim();
        var task = new RbpServerTask(new Server(), new Tracer());
        // SignalEventsTo hands the task to the processor as a process-event handler. StartLoading
        // returns the running thread, and runs are 10 ms apart.
        var thread = new RbpLoader(processor, stop, TimeSpan.FromMilliseconds(10)).SignalEventsTo(task).CreateExecutor().StartLoading();

        // At least three runs happen before stop is set, and the thread must then end within five
        // seconds.
        Assert.True(SpinWait.SpinUntil(() => processor.Calls >= 3, 5000));
        stop.Set();
        Assert.True(thread.Join(5000));
        // The task is registered exactly once, and the processor ran at Lowest priority.
        Assert.Same(task, processor.Handlers.Single());
        Assert.Equal(ThreadPriority.Lowest, processor.Priority);
    }

    [Fact]
    public void Loader_BacksOffAfterFailedRun_AndStopEndsTheBackOff()
    {
        // Every run reports failure.
        var processor = new Processor { Result = _ => false };
        var stop = new ManualResetEventSlim();
        var thread = new RbpLoader(processor, stop, TimeSpan.FromMilliseconds(10)).CreateExecutor().StartLoading();

        // After the single failed run, half a second passes without a second call even though the
        // interval is 10 ms, so a failure waits longer than the normal interval.
        Assert.True(SpinWait.SpinUntil(() => processor.Calls == 1, 5000));
        Thread.Sleep(500);
        Assert.Equal(1, processor.Calls);
        // Setting stop cuts that wait short and ends the thread.
        stop.Set();
        Assert.True(thread.Join(5000));
    }

    [Fact]
    public async Task ServerTask_SendsOnlyIngestedMailAndTracesCount()
    {
        var server = new Server();
        var trace = new Tracer();
        // The failed mail sits between two ingested ones.
        await new RbpServerTask(server, trace).LoadProcessed(new IngestableMail[] { Mail("m1"), new FailedMail(DateTime.UtcNow, "x"), Mail("m2") });

        // Only the IngestedMail items are forwarded, in their original order, and the traced count
        // is 2.
        Assert.Equal(new[] { "m1", "m2" }, server.Sent.Select(m => m.MessageId));
        Assert.Equal(new object[] { IngestEventIds.IngestSentToServer, 2 }, trace.Calls.Single());
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task ServerTask_NothingToSend_TracesZeroAndSendsNothing(bool nullInput)
    {
        var server = new Server();
        var trace = new Tracer();
        // Null input and a list containing only failures must behave the same.
        await new RbpServerTask(server, trace).LoadProcessed(nullInput ? null : new IngestableMail[] { new FailedMail(DateTime.UtcNow, "x") });

        // The server is never called, so Sent stays null, yet a count of 0 is still traced.
        Assert.Null(server.Sent);
        Assert.Equal(new object[] { IngestEventIds.IngestSentToServer, 0 }, trace.Calls.Single());
    }
}
