using System;
using System.Collections.Concurrent;
using System.Threading;
using Obrabex.Libraries.TaskManager;
using Obrabex.Libraries.TaskManager.Interfaces;
using Xunit;

public class TaskManagerTests
{
    /// <summary>
    /// Its counters are static, so they are shared by every instance in the concurrency test.
    /// </summary>
    private sealed class SleepTask : BaseTask
    {
        public static int Running, MaxRunning, Runs;
        protected override void OnRun()
        {
            var now = Interlocked.Increment(ref Running);
            // Taking the maximum is a read followed by a write, so it is locked; `Interlocked`
            // alone would not keep it correct.
            lock (typeof(SleepTask)) MaxRunning = Math.Max(MaxRunning, now);
            // Wait for a second runner (none comes for the last task), so the pool's limit is what caps MaxRunning.
            SpinWait.SpinUntil(() => Volatile.Read(ref Running) >= 2 || Volatile.Read(ref Runs) >= 4, 5000);
            Interlocked.Decrement(ref Running);
            // `Running` is decremented before `Runs` is raised, so once four runs have finished,
            // the fifth task waits only on `Runs`.
            Interlocked.Increment(ref Runs);
        }
        protected override string getTaskType() => "sleep";
    }

    /// <summary>
    /// Polls up to 200 times, 25 ms apart, which is about 5 s. It checks once more at the end, so a
    /// condition met on the last sleep still counts.
    /// </summary>
    private static bool WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++) Thread.Sleep(25);
        return condition();
    }

    [Fact]
    public void Tasks_RunAtMostNAtATime_AndReportChanges()
    {
        // A limit of two at a time, with five tasks queued below.
        var manager = new TaskManager(2);
        var changes = new ConcurrentQueue<TaskChangeType>();
        manager.TaskChanged += (s, e) => changes.Enqueue(e.ChangeType);
        var tasks = new BaseTask[5];
        for (var i = 0; i < tasks.Length; i++) manager.Add(tasks[i] = new SleepTask());

        manager.Start();
        Assert.True(WaitFor(() => Array.TrueForAll(tasks, t => t.State == TaskState.Complete)));
        manager.Stop();

        // Exactly 2 shows both that two tasks overlapped and that the limit held.
        Assert.Equal(2, SleepTask.MaxRunning);
        Assert.Equal(5, changes.Count(c => c == TaskChangeType.Starting));
        // Stopped events can arrive after a task's state reads Complete, so the test waits for
        // them instead of counting at once.
        Assert.True(WaitFor(() => changes.Count(c => c == TaskChangeType.Stopped) == 5));
        // Stopping a manager that is already stopped throws.
        Assert.Throws<InvalidOperationException>(() => manager.Stop());
    }

    [Fact]
    public void StoppedTask_IsNotRun_UntilStartedAgain()
    {
        var manager = new TaskManager(1);
        var task = new StopProbe();
        manager.Add(task);
        // Stopping the task before the manager starts marks it Stopped, so the dispatcher passes
        // over it.
        manager.StopTask(task.Id);

        manager.Start();
        // Gives the dispatcher 300 ms in which it could have run the task.
        Thread.Sleep(300);
        Assert.Equal(0, task.Runs);
        Assert.Equal(TaskState.Stopped, task.State);

        manager.StartTask(task.Id);
        Assert.True(WaitFor(() => task.State == TaskState.Complete));
        Assert.Equal(1, task.Runs);
        manager.Stop();
    }

    [Fact]
    public void CancelledIdleTask_IsRemoved()
    {
        var manager = new TaskManager(1);
        var task = new StopProbe();
        manager.Add(task);

        // No `Start` is needed: an idle task is removed as soon as it is cancelled.
        manager.CancelTask(task.Id);

        Assert.Null(manager.Find(t => t.Id == task.Id));
        Assert.Empty(manager.GetTasksInformation());
    }

    [Fact]
    public void FinishedTask_EndsComplete_AndLeavesTheManagerWhenItAsksTo()
    {
        var manager = new TaskManager(1);
        var kept = new StopProbe();
        var removed = new StopProbe { RemoveOnComplete = true };
        manager.Add(kept);
        manager.Add(removed);

        manager.Start();
        // Waits until the self-removing task has left and the kept one is Complete.
        Assert.True(WaitFor(() => manager.Find(t => t.Id == removed.Id) == null && kept.State == TaskState.Complete));

        Assert.Equal(kept.Id, Assert.Single(manager.GetTasksInformation()).Id);
        manager.Stop();
    }

    [Fact]
    public void RestartedManager_ReloadsStoredTasks_AndRunsAndStoresNewOnes()
    {
        var storage = new MemoryStorage();
        var pool = new RecordingPool();
        var manager = new TaskManager(storage, pool, 1);
        // A first start and stop with no tasks, so the next `Start` is a restart.
        manager.Start();
        manager.Stop();
        var stored = new StopProbe();
        // Written while the manager is stopped, so only a reload from storage on the next `Start`
        // can make it run.
        storage.Write(stored);

        manager.Start();
        var added = new StopProbe[30];
        // The 5 ms gaps spread the additions over several dispatcher passes.
        for (var i = 0; i < added.Length; i++) { manager.Add(added[i] = new StopProbe()); Thread.Sleep(5); }

        // The manager writes each task's state back to storage, and `StateOf` reads the last
        // written state.
        Assert.True(WaitFor(() => stored.Runs == 1 && Array.TrueForAll(added, t => storage.StateOf(t.Id) == TaskState.Complete)));
        Assert.True(Array.TrueForAll(added, t => t.Runs == 1));
        // Only the new dispatcher hands out tasks: the stopped one has ended.
        Assert.Single(pool.Dispatchers);
        manager.Stop();
    }

    [Fact]
    public void TaskCancelledAfterTheDispatcherLookedAtTheQueue_IsNotStarted_AndTheDispatcherGoesOn()
    {
        // With `InlinePool` each task runs on the dispatcher thread, so the canceller's callback
        // runs in the middle of that pass.
        var manager = new TaskManager(new MemoryStorage(), new InlinePool(), 1);
        var cancelled = new DueProbe();
        // Runs on the dispatcher thread, after its pass took the queue but before it reaches the second task.
        var canceller = new StopProbe { Then = () => manager.CancelTask(cancelled.Id) };
        manager.Add(canceller);
        manager.Add(cancelled);

        manager.Start();
        var later = new StopProbe();
        // Added after start; its completion shows the dispatcher carried on past the cancelled
        // task.
        manager.Add(later);
        Assert.True(WaitFor(() => later.State == TaskState.Complete));
        Assert.Equal(0, cancelled.Runs);
        manager.Stop();
    }

    private sealed class InlinePool : ITaskThreadPool
    {
        public void Process(Action<BaseTask> action, BaseTask task) => action(task);
    }

    /// <summary>Like the add-in's large-file task, it asks to run again after a stop.</summary>
    private sealed class DueProbe : BaseTask
    {
        public int Runs;
        public override bool ShouldRun() => true;
        protected override void OnRun() => Runs++;
        protected override string getTaskType() => "due";
    }

    private sealed class RecordingPool : ITaskThreadPool
    {
        /// <summary>
        /// Used as a set of the thread IDs that called `Process`.
        /// </summary>
        public readonly ConcurrentDictionary<int, bool> Dispatchers = new ConcurrentDictionary<int, bool>();
        public void Process(Action<BaseTask> action, BaseTask task)
        {
            Dispatchers[Thread.CurrentThread.ManagedThreadId] = true;
            // Queues the work and returns at once, so the dispatcher thread is not held by the
            // task.
            ThreadPool.QueueUserWorkItem(_ => action(task));
        }
    }

    private sealed class MemoryStorage : ITaskStorage
    {
        private readonly ConcurrentDictionary<Guid, BaseTask> _tasks = new ConcurrentDictionary<Guid, BaseTask>();
        /// <summary>
        /// Kept apart from `_tasks` so that a task's last state can still be read after `Delete`
        /// has removed the task.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, TaskState> _states = new ConcurrentDictionary<Guid, TaskState>();
        public void Write(BaseTask task) { _tasks[task.Id] = task; _states[task.Id] = task.State; }
        public BaseTask[] GetTasks() => System.Linq.Enumerable.ToArray(_tasks.Values);
        public void Delete(BaseTask task) => _tasks.TryRemove(task.Id, out _);
        public TaskState? StateOf(Guid id) => _states.TryGetValue(id, out var state) ? state : (TaskState?)null;
    }

    private sealed class StopProbe : BaseTask
    {
        public int Runs;
        public Action Then;
        protected override void OnRun() { Runs++; Then?.Invoke(); }
        protected override string getTaskType() => "probe";
    }
}

internal static class QueueExtensions
{
    /// <summary>
    /// Counts the matching items in an enumeration of the queue, which is a snapshot taken while
    /// other threads may still be enqueuing.
    /// </summary>
    public static int Count<T>(this ConcurrentQueue<T> queue, Func<T, bool> match) => System.Linq.Enumerable.Count(queue, match);
}
