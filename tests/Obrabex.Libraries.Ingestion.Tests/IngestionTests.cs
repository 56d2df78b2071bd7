/*
 * Tests for the ingestion state library. Each test builds StateFileProcessor instances over one
 * temporary state file and drives StateProcessor, DateGenerator, RbpHistoryStore,
 * IngestionPerformer or the Bootstrapper. Assertions cover both the results and the event codes
 * captured by two recording trace sources. Every StateFileProcessor in a test shares those trace
 * sources, and Dispose deletes the file's directory afterwards. The nested fakes replace the
 * loader, log writer, processor and trace factory, so failures, written text and threading can be
 * observed directly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Autofac;
using Newtonsoft.Json;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core.Logging;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.Ingestion;
using Obrabex.Libraries.Ingestion.Contract;
using Obrabex.Libraries.Ingestion.Logging;
using Obrabex.Libraries.Ingestion.Models;
using Obrabex.Libraries.Ingestion.V2;
using Xunit;

public sealed class IngestionTests : IDisposable
{
    /// <summary>
    /// The GUID directory is new for each test instance, so state written by one test is never read
    /// by another. Dispose removes the whole directory.
    /// </summary>
    private readonly string _file = Path.Combine(Path.GetTempPath(), "ingest-" + Guid.NewGuid().ToString("N"), "state.log");
    /// <summary>
    /// Each recorder is shared by every processor that Files() builds in a test, so codes traced by
    /// several instances collect in one list.
    /// </summary>
    private readonly Rec<IngestEventIds> _ingestTrace = new Rec<IngestEventIds>();
    private readonly Rec<CoreEventIds> _coreTrace = new Rec<CoreEventIds>();

    public void Dispose()
    {
        // The guard is needed because a test that never wrote state leaves no directory, and
        // Directory.Delete throws on a missing path. Passing true also removes state.log itself.
        if (Directory.Exists(Path.GetDirectoryName(_file))) Directory.Delete(Path.GetDirectoryName(_file), true);
    }

    /// <summary>
    /// A new processor is built on each call, but all of them use the same path, so a later Files()
    /// reads what an earlier one wrote. Passing a loader replaces the file-backed one, as the
    /// BrokenLoader test does.
    /// </summary>
    private StateFileProcessor Files(IStateStreamLoader loader = null) =>
        new StateFileProcessor(_coreTrace, _ingestTrace, loader ?? new StateStreamLoader(_file));

    [Fact]
    public void ProcessingTimes_FirstRunPlans365DaysAndSecondRunReplansThemWithoutDuplicates()
    {
        // No state file is written first, so this exercises the first run from empty state.
        var processor = new StateProcessor(Files());

        var first = processor.ProcessingTimes().ToList();
        var second = processor.ProcessingTimes().ToList();

        // The first call plans 365 days starting with today's UTC date.
        Assert.Equal(365, first.Count);
        Assert.Equal(DateTime.UtcNow.Date, first[0]);
        // The second call replays the same 365 distinct days, and the file still holds exactly 365
        // processes, so the second run added none.
        Assert.Equal(365, second.Distinct().Count());
        Assert.Equal(365, Files().ReadFromFile().IngestionProcesses.Count());
    }

    [Fact]
    public void ProcessingTimes_ResumesTodayFromLastEmailTimeAndRecordsTheDayOnce()
    {
        // The last mail was sent a minute ago, and yesterday is stored as a completed day.
        DateTime sent = DateTime.UtcNow.AddMinutes(-1);
        Files().WriteToFile(new ProcessingState
        {
            IngestionProcesses = new List<IngestionProcess> { new IngestionProcess { Date = DateTime.UtcNow.Date.AddDays(-1), Completed = true } },
            Emails = new List<IngestedEmail> { new IngestedEmail { MessageId = "m1", SentUtc = sent, Completed = true } }
        });
        var processor = new StateProcessor(Files());

        // Both calls return only the mail's send time, so today resumes from the last email rather
        // than from midnight.
        Assert.Equal(new[] { sent }, processor.ProcessingTimes());
        Assert.Equal(new[] { sent }, processor.ProcessingTimes());
        // Yesterday's process plus one process for today makes 2, even after two calls.
        Assert.Equal(2, Files().ReadFromFile().IngestionProcesses.Count());
        // HasBeenIngested is answered by message id from the stored Emails list.
        Assert.True(processor.HasBeenIngested("m1"));
        Assert.False(processor.HasBeenIngested("m2"));
    }

    [Fact]
    public void ProcessingTimes_PlansEveryDayAfterTheLastMailSentOnAnEarlierDay()
    {
        // The mail was sent at 15:00 two days ago, and that day is stored as completed.
        DateTime sent = DateTime.UtcNow.Date.AddDays(-2).AddHours(15);
        Files().WriteToFile(new ProcessingState
        {
            IngestionProcesses = new List<IngestionProcess> { new IngestionProcess { Date = sent.Date, Completed = true } },
            Emails = new List<IngestedEmail> { new IngestedEmail { MessageId = "m1", SentUtc = sent, Completed = true } }
        });

        // Dates come newest first, today then yesterday. The completed day of the mail itself is
        // not planned again.
        Assert.Equal(new[] { DateTime.UtcNow.Date, DateTime.UtcNow.Date.AddDays(-1) }, new StateProcessor(Files()).ProcessingTimes());
    }

    [Theory]
    [InlineData("not json")]
    [InlineData("null")]
    public void ReadFromFile_CorruptFileIsTracedRecreatedAndReadAgain(string contents)
    {
        // A valid file is written first so that the directory and file exist. It is then
        // overwritten with unparsable text or the JSON literal null.
        Files().WriteToFile(new ProcessingState());
        File.WriteAllText(_file, contents);

        ProcessingState state = Files().ReadFromFile();

        // The read must still return empty state, trace both a core fault and a recreate event,
        // and leave the file holding the serialized empty state.
        Assert.Empty(state.IngestionProcesses);
        Assert.Contains(IngestEventIds.IngestionStateFileRecreated, _ingestTrace.Codes);
        Assert.Contains(CoreEventIds.GenericFault, _coreTrace.Codes);
        Assert.Equal("{\"IngestionProcesses\":[],\"Emails\":[]}", File.ReadAllText(_file));
    }

    [Fact]
    public void ReadFromFile_ThrowsWhenTheFileStaysUnreadableAfterRecreate()
    {
        // BrokenLoader fails on every stream request, so the read after the recreate also fails.
        // Assert.Throws matches the exact type, so the processor must surface a plain Exception
        // rather than the IOException.
        Assert.Throws<Exception>(() => Files(new BrokenLoader()).ReadFromFile());
        // The recreate attempt is traced before the failure escapes.
        Assert.Contains(IngestEventIds.IngestionStateFileRecreated, _ingestTrace.Codes);
    }

    [Fact]
    public void RbpHistoryStore_WritesStartAndEndTimesToTheLog()
    {
        // LogWriter collects as text whatever the store writes into each stream.
        var writer = new LogWriter();
        var store = new RbpHistoryStore(writer);

        store.ProcessingStarted(new DateTime(2024, 3, 10, 8, 5, 0));
        store.ProcessingCompleted(new DateTime(2024, 3, 10, 9, 0, 0));

        // Each time is written in "yyyy-MM-dd HH:mm:ssZ" form followed by a semicolon. The
        // unspecified-kind inputs appear unchanged, so 08:05 stays 08:05.
        Assert.Equal("2024-03-10 08:05:00Z;2024-03-10 09:00:00Z;", writer.Text.ToString());
    }

    [Fact]
    public void DatesFrom_HistoricalWalksBackFromTheCursorAndCurrentCoversStartToNow()
    {
        DateTime now = DateTime.UtcNow;
        var info = new StateInformation();
        // The historical range runs backwards: start 10 May, end 1 May, cursor 5 May.
        info.Configuration.HistoricalStart = new DateTime(2024, 5, 10);
        info.Configuration.HistoricalEnd = new DateTime(2024, 5, 1);
        info.State.HistoricalCursor = new DateTime(2024, 5, 5);
        // The current range starts two and a half days before the captured now.
        info.Configuration.CurrentStart = now.AddDays(-2.5);

        IngestionDates dates = new DateGenerator().DatesFrom(info);

        // Walking back from the cursor includes the cursor day and stops before the end day,
        // giving 5, 4, 3, 2.
        Assert.Equal(new[] { 5, 4, 3, 2 }, dates.Historical.Select(d => d.Day));
        List<DateTime> current = dates.Current.ToList();
        // The current dates come from the clock, so apart from the count they are checked against
        // bounds: at most one day before the start, and a last date no earlier than the captured
        // now.
        Assert.Equal(3, current.Count);
        Assert.True(current.First() >= info.Configuration.CurrentStart.AddDays(-1), "current date before the current start");
        Assert.True(current.Last() >= now, "today missing from current dates");
    }

    [Fact]
    public void Performer_SendsOnceAndOnAnIntervalUntilStopped()
    {
        var processor = new CountingProcessor();
        // The runner calls the processor on its own thread, and the performer turns triggers into
        // runner actions.
        var runner = new IngestionRunner(processor, _ingestTrace);
        var performer = new IngestionPerformer(runner);

        // A one-off send runs the processor once, and the runner thread then ends by itself.
        performer.TriggerSend();
        Assert.True(SpinWait.SpinUntil(() => processor.Count == 1 && !runner.IsAlive, 5000));

        // With a 10 ms interval, processing repeats until at least two more runs have happened.
        performer.TriggerInterval(TimeSpan.FromMilliseconds(10));
        Assert.True(SpinWait.SpinUntil(() => processor.Count >= 3, 5000));
        // Stop both ends the thread and cancels the token last passed to Process.
        performer.TriggerStop();
        Assert.True(SpinWait.SpinUntil(() => !runner.IsAlive, 5000));
        Assert.True(processor.LastToken.IsCancellationRequested);
        // Only the interval start and stop are traced, in that order; the one-off send traced
        // nothing.
        Assert.Equal(new[] { IngestEventIds.IngestStartIntervalTrigger, IngestEventIds.IngestStopIntervalTrigger }, _ingestTrace.Codes.ToArray());
    }

    [Fact]
    public void Bootstrapper_RegistersTheIngestionTraceSource()
    {
        // The factory is registered before Register runs, so the bootstrapper's trace source is
        // created through it.
        var builder = new ContainerBuilder();
        var factory = new Factory();
        builder.RegisterInstance<ITraceFactory>(factory);
        new Bootstrapper().Register(builder);

        using (IContainer container = builder.Build())
        {
            // Two resolves return one instance, and the factory was asked only once, under the
            // library's name.
            Assert.Same(container.Resolve<ITraceSource<IngestEventIds>>(), container.Resolve<ITraceSource<IngestEventIds>>());
            Assert.Equal(new[] { "Obrabex.Libraries.Ingestion" }, factory.Names.ToArray());
        }
    }

    /// <summary>
    /// Records each requested source name. CreateAnalytics throws, so any request for an analytics
    /// source fails the test.
    /// </summary>
    private sealed class Factory : ITraceFactory
    {
        public List<string> Names { get; } = new List<string>();
        public ITraceSource<T> Create<T>(string name) where T : struct
        {
            Names.Add(name);
            return new Rec<T>();
        }
        public ITraceSource<T> CreateAnalytics<T>(string name, SourceLevels levels) where T : struct => throw new NotSupportedException();
    }

    /// <summary>
    /// The stream request always fails, while the other members do nothing, so deleting and
    /// reinitializing the file appear to succeed.
    /// </summary>
    private sealed class BrokenLoader : IStateStreamLoader
    {
        public Stream ProvideStateStream() => throw new IOException("locked");
        public void DeleteStream() { }
        public void InitilizeFile() { }
        public void WriteToFile(ProcessingState state) { }
    }

    private sealed class LogWriter : ILoadLogWriter
    {
        public StringBuilder Text { get; } = new StringBuilder();
        public Stream CreateLogStream() => new MemoryStream();
        /// <summary>
        /// The cast only holds for streams from CreateLogStream. Each write appends that stream's
        /// bytes as UTF-8 text.
        /// </summary>
        public void WriteStream(Stream stream) => Text.Append(Encoding.UTF8.GetString(((MemoryStream)stream).ToArray()));
    }

    /// <summary>
    /// Process runs on the runner's thread while the test polls Count, which is why the increment
    /// is interlocked.
    /// </summary>
    private sealed class CountingProcessor : IIngestionProcessor
    {
        private int _count;
        public int Count => _count;
        public CancellationToken LastToken { get; private set; }
        public void Process(CancellationToken cancellationToken)
        {
            LastToken = cancellationToken;
            Interlocked.Increment(ref _count);
        }
    }

    /// <summary>
    /// Every code is enabled, and each Trace overload records only the code. Argument delegates are
    /// never invoked. The remaining members come from NullTraceSource.
    /// </summary>
    private sealed class Rec<T> : NullTraceSource, ITraceSource<T> where T : struct
    {
        public List<T> Codes { get; } = new List<T>();
        public bool IsEnabled(T code) => true;
        public void Trace(T code, Func<object[]> arguments) => Codes.Add(code);
        public void Trace(T code, params object[] arguments) => Codes.Add(code);
        public void Trace(TraceEventType etOverride, T code, Func<object[]> arguments) => Codes.Add(code);
        public void Trace(TraceEventType etOverride, T code, params object[] arguments) => Codes.Add(code);
    }
}
