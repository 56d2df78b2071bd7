/*
 * Runs named actions either repeatedly on timers driven by the default scheduler configuration
 * section or once from a console command line. Actions are kept in a case-insensitive dictionary
 * keyed by Id, filled directly, from delegates, or by reflecting over public static methods that
 * take a trace context and a wait handle. Start resolves each enabled configured task to a
 * registered action or to a static method on a configured type, and wraps it in a RunningAction
 * whose one-shot timer re-arms itself after every run. Stop sets the shared stop event, disposes
 * each RunningAction and clears the list. ExecuteCommandLine instead runs one task synchronously
 * with configuration parameters merged with command-line switches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Server.Utilities.Config;

namespace Obrabex.Sdx.Server.Utilities
{
  public class Scheduler : IEnumerable<ScheduleActionInfo>, IDisposable
  {
    /// <summary>
    /// Shared by the scheduler and every RunningAction, so all task progress, success and failure
    /// events go to one source.
    /// </summary>
    private static readonly TraceSourceEx s_trace = TraceSourceEx.Create("Utilities.Scheduler");

    /// <summary>
    /// Sentinel result compared by reference: an action returning exactly this object gets no
    /// success trace in RunningAction.Run.
    /// </summary>
    public static readonly object NoLog = new object();

    /// <summary>
    /// The finalizer passes false, so Stop and timer teardown happen only through an explicit
    /// Dispose.
    /// </summary>
    ~Scheduler() { Dispose(false); }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool dispose)
    {
      if(dispose)
      {
        Stop();
      }
    }

    /// <summary>
    /// Case-insensitive keys mean registering "Cleanup" after "cleanup" replaces the first entry
    /// instead of adding a second.
    /// </summary>
    private readonly Dictionary<string, ScheduleActionInfo> _actions = new Dictionary<string, ScheduleActionInfo>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Filled by Start, one entry per enabled configured task; emptied by Stop after each entry is
    /// disposed.
    /// </summary>
    private readonly List<RunningAction> _timers = new List<RunningAction>();
    /// <summary>
    /// Set by Stop and handed to every timer callback as its state, so a callback that fires after
    /// Stop skips its action.
    /// </summary>
    private readonly ManualResetEvent _stop = new ManualResetEvent(false);

    public Scheduler() { }

    /// <summary>
    /// A null sequence gives an empty scheduler; duplicate Ids keep the last action seen.
    /// </summary>
    public Scheduler(IEnumerable<ScheduleActionInfo> actions)
    {
      if(actions != null)
      {
        foreach(var a in actions)
        {
          RegisterAction(a);
        }
      }
    }

    public Scheduler(params ScheduleActionInfo[] actions)
    {
      if(actions != null)
      {
        foreach(var a in actions)
        {
          RegisterAction(a);
        }
      }

    }

    public void RegisterAction (ScheduleActionInfo action)
    {
      // Replaces any existing action with the same Id rather than throwing.
      _actions[action.Id] = action;
    }

    public void RegisterAction(string id, Action<ITaskTraceContext, WaitHandle> callback)
    {
      // check for description, from C# methods
      var help = callback.Method.GetCustomAttributes(typeof(DescriptionAttribute), true).Cast<DescriptionAttribute>().FirstOrDefault()?.Description;

      // help is null when the target method has no DescriptionAttribute, and command-line help
      // then reports that none is available.
      RegisterAction(id, help, callback);
    }

    public void RegisterAction (string id, string help, Action<ITaskTraceContext, WaitHandle> callback)
    {
      // The action is wrapped as a function returning null; a null result is not NoLog, so Run
      // still traces success for it.
      RegisterAction(new ScheduleActionInfo(id, help, (ct, wh) => { callback?.Invoke(ct, wh); return null; }));
    }

    public void RegisterFunc (string id, Func<ITaskTraceContext, WaitHandle, object> callback)
    {
      // check for description, from C# methods
      var help = callback.Method.GetCustomAttributes(typeof(DescriptionAttribute),true).Cast<DescriptionAttribute>().FirstOrDefault()?.Description;

      RegisterFunc(id, help, callback);
    }

    public void RegisterFunc (string id, string help, Func<ITaskTraceContext, WaitHandle, object> callback)
    {
      // A null callback still registers a task whose function returns null.
      RegisterAction(new ScheduleActionInfo(id, help, (ct, wh) =>
      {
        return callback?.Invoke(ct, wh);
      }));
    }

    /// <summary>
    /// A method qualifies when it has exactly two parameters whose types accept ITaskTraceContext
    /// and WaitHandle, so "static void Purge(ITaskTraceContext c, WaitHandle w)" becomes task
    /// "Purge", and void methods yield a null result.
    /// </summary>
    public void RegisterActionsFromClasses (params Type[] types)
    {
      foreach(var type in types)
      {
        var methods = type.GetMethods(BindingFlags.Public | BindingFlags.Static);

        foreach(var mi in methods)
        {
          var pi = mi.GetParameters();

          if(pi.Length == 2 && pi[0].ParameterType.IsAssignableFrom(typeof(ITaskTraceContext)) &&
            pi[1].ParameterType.IsAssignableFrom(typeof(WaitHandle)))
          {
            // it's probably an action or function compatible with what we do, so register it

            var desc = mi.GetCustomAttributes(typeof(DescriptionAttribute), true)
              .Cast<DescriptionAttribute>().FirstOrDefault();
            // Methods with the same name in different types share one Id, so the last one
            // registered wins.
            RegisterFunc(mi.Name, desc == null ? null : desc.Description, (a, b) =>
            {
              try
              {
                return mi.Invoke(null, new object[] { a, b });
              }
              catch(TargetInvocationException x) when(x.InnerException != null)
              {
                x.InnerException.TryRethrow();
                // Reached only if the inner exception was not thrown, in which case the reflection
                // wrapper itself propagates.
                throw;
              }
            });
          }
        }
      }
    }

    /// <summary>
    /// Holds the state of one configured schedule and is itself the trace context given to the
    /// action, so every trace it writes is tagged with TaskName.
    /// </summary>
    private class RunningAction : ITaskTraceContext, IDisposable
    {
      /// <summary>
      /// Serializes invocations of the action and lets Dispose wait until a running invocation has
      /// returned.
      /// </summary>
      readonly object _running = new object();

      public Func<ITaskTraceContext, WaitHandle, object> Action;
      public Timer Timer;
      public string TaskName;
      public Scheduler Scheduler;
      public System.Collections.Specialized.NameValueCollection Parameters;
      /// <summary>
      /// Delay between the end of one run and the start of the next; a negative value stops
      /// re-arming, so the task runs once.
      /// </summary>
      public TimeSpan Period;

      System.Collections.Specialized.NameValueCollection ITaskTraceContext.Parameters => Parameters;

      public bool IsVerbose => s_trace.IsVerbose;

      public void TraceWarning(string text, params object[] p)
      {
        // Formatting happens only when arguments are passed, so text containing braces but no
        // arguments is logged as written.
        s_trace.Trace(SchedulerEventCode.TaskProgressWarning2, TaskName, p.Length == 0 ? text : string.Format(text, p));
      }

      public void TraceInfo(string text, params object[] p)
      {
        s_trace.Trace(SchedulerEventCode.TaskProgressInfo2, TaskName, p.Length == 0 ? text : string.Format(text, p));
      }

      public void TraceError(string text, params object[] p)
      {
        s_trace.Trace(SchedulerEventCode.TaskProgressError2, TaskName, p.Length == 0 ? text : string.Format(text, p));
      }

      public void TraceVerbose(string text, params object[] p)
      {
        s_trace.Trace(SchedulerEventCode.TaskProgressVerbose2, TaskName, p.Length == 0 ? text : string.Format(text, p));
      }

      /// <summary>
      /// Timer callback; its state o is the scheduler's stop handle.
      /// </summary>
      public void Run (object o)
      {
        // don't run a task if we're disposed already
        if(_disposed)
        {
          return;
        }

        // attach a new activity ID for the action
        var prefix = TaskName ?? string.Empty;
        // Activity prefix is "s" plus up to three leading characters of the task name, so
        // "Cleanup" gives "sCle" and a null name gives "s".
        var lf = new LogicalFlow(new LogicalFlowRequest("s" + prefix.Substring(0, Math.Min(3, prefix.Length))));
        using (lf)
        {
          var stop = o as WaitHandle;

          // A signalled stop skips the action but still falls through to the re-arm step below.
          if (stop == null || !stop.WaitOne(0, false))
          {
            try
            {
              object r;

              // don't run a task that is already running - lock the action info just in case there are two timer threads
              lock (_running)
              {
                // Under the lock, overlapping callbacks for the same task run one after another
                // rather than concurrently.
                r = Action.Invoke(this, stop);
              }

              // Any other result, null included, is logged as success; exceptions go to the
              // failure trace and do not stop rescheduling.
              if (r != NoLog)
              {
                // report success of operation
                s_trace.Trace(SchedulerEventCode.TaskSucceeded2, TaskName, r);
              }
            }
            catch (Exception x)
            {
              // report failure of operation
              s_trace.Trace(SchedulerEventCode.TaskFailed2, TaskName, x);
            }
          }

          // always schedule a new action upon exit (unless period is negative)
          var timer = Timer;
          // Because the timer is one-shot, the period counts from the end of a run: a 60 s period
          // and a 10 s run put starts 70 s apart.
          if (timer != null && Period >= TimeSpan.Zero)
          {
            try
            {
              timer.Change((long)Period.TotalMilliseconds, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
              // the timer was disposed by Stop; nothing to re-arm
            }
          }
        }
      }
      
      ~RunningAction() { Dispose(false); }

      public void Dispose()
      {
        Dispose(true);
        GC.SuppressFinalize(this);
      }

      private void Dispose(bool dispose)
      {
        if (dispose)
        {
          // run a single pass over the lock to wait for any active actions
          lock (_running)
          {
            // Acquiring the lock blocks until an in-progress invocation returns before the timer
            // is torn down.
            Thread.Sleep(0);
          }

          // prevent further callbacks
          if (Timer != null)
          {
            Timer.Change(Timeout.Infinite, Timeout.Infinite);

            // there's no way to wait for a pending callback to complete; the _disposed variable guards this
            Timer.Dispose();
            Timer = null;
          }
        }

        // Set on both dispose paths so a callback already queued returns at the top of Run.
        _disposed = true;
      }

      private bool _disposed;
    }

    public int ExecuteCommandLine(IEnumerable<string> commandLine)
    {
      // Ctrl+C raises CancelKeyPress instead of being read as console input.
      Console.TreatControlCAsInput = false;

      using (var wh = new ManualResetEvent(false))
      {
        ConsoleCancelEventHandler handler = (sender, e) =>
          {
            // Cancel stays false, so the process still terminates after the handler; the action
            // sees the stop handle set only until then.
            e.Cancel = false;
            wh.Set();
          };
        
        Console.CancelKeyPress += handler;

        try
        {
          return ExecuteCommandLine(commandLine, wh);
        }
        finally
        {
          // Unsubscribed before the event is disposed so a later Ctrl+C cannot set a disposed
          // handle.
          Console.CancelKeyPress -= handler;
        }
      }
    }

    public int ExecuteCommandLine(IEnumerable<string> commandLine, WaitHandle stop)
    {
      // Arguments are consumed front to back: task Id first, then switches.
      var args = new Queue<string>(commandLine);

      // no args or explicit request for help
      if(!args.Any() || args.Peek() == "/?")
      {
        Console.WriteLine("Available tasks:");
        foreach(var a in this.OrderBy(x => x.Id))
        {
          Console.WriteLine("  {0}", a.Id);
        }
        Console.WriteLine();
        Console.WriteLine("Run '<taskname> /?' for help");
        // Exit codes: -1 for the task list, an unknown task, task help or a bad argument; 1 when
        // the task throws; 0 on success.
        return -1;
      }

      // consume the next argument which will be the task
      var taskId = args.Dequeue();

      // find the task action in our active actions
      var ai = _actions.Values.FirstOrDefault(x => x.Id.Equals(taskId, StringComparison.OrdinalIgnoreCase));

      if(ai == null)
      {
        Console.WriteLine("Task '{0}' is unknown.", taskId);
        return -1;
      }

      // if the next argument is a help request, return help
      if(args.Count > 0 && args.Peek() == "/?")
      {
        if(ai.Help == null)
        {
          Console.WriteLine("No help is available for this task.");
        }
        else
        {
          Console.WriteLine(ai.Id + " " + ai.Help);
        }
        return -1;
      }

      var parms = new System.Collections.Specialized.NameValueCollection();
      // Copies the parameters of the configured task whose Action matches the Id; if several
      // match, the last one wins, and switches then override the copy.
      foreach(SchedulerTask st in SchedulerSection.DefaultSection.Tasks)
      {
        if(taskId.Equals(st.Action, StringComparison.OrdinalIgnoreCase))
        {
          // use settings from the config file
          parms = new System.Collections.Specialized.NameValueCollection(st.Parameters);
        }
      }

      // load any further arguments
      // parse arguments, they're key/value pairs with no value implying "1"
      while(args.Count > 0)
      {
        var key = args.Dequeue();

        // Switch names drop their first character, so "/days 7 /force" gives days=7 and force=1;
        // only a following "/" marks a missing value, so "-a -b" gives a="-b".
        if(!key.StartsWith("/") && !key.StartsWith("-"))
        {
          Console.WriteLine("Unexpected argument: " + key);
          return -1;
        }

        string val;
        if(args.Count == 0 || args.Peek().StartsWith("/"))
        {
          val = "1";
        }
        else
        {
          val = args.Dequeue();
        }

        // get value of switch
        parms[key.Substring(1)] = val;
      }

      // determine verbosity
      var verbose = parms["verbose"] == "1";
      // quiet wins over verbose when both are given.
      if(parms["quiet"] == "1")
      {
        verbose = false;
      }

      var ct = new TaskTraceConsole(ai.Id, parms,verbose, true);

      // run the action
      ct.TraceInfo("== Manually started task {0} on {1}", ai.Id, DateTime.UtcNow.ToString("o"));
      var sw = System.Diagnostics.Stopwatch.StartNew();
      if(ct.IsVerbose)
      {
        ct.TraceVerbose("== Parameters: ");
        foreach(var x in parms.Keys)
        {
          ct.TraceVerbose("==   {0}: {1}", x, parms[(string)x]);
        }
      }

      object result;
      try
      {
        // Runs synchronously on the calling thread with the caller's stop handle.
        result = ai.Action(ct, stop);
      }
      catch(Exception x)
      {
        // The full exception with stack trace is printed only in verbose mode.
        ct.TraceError("== Task failed: {0}", ct.IsVerbose ? x.ToString() : x.Message);
        return 1;
      }

      ct.TraceInfo("== Completed successfully on {0}. Elapsed: {1} ms. Result: {2}", DateTime.UtcNow.ToString("o"),
        sw.ElapsedMilliseconds, result ?? "n/a");
      return 0;
    }

    /// <summary>
    /// Blocks the calling thread until stop is signalled, then tears every timer down.
    /// </summary>
    public void Run(WaitHandle stop)
    {
      Start();
      stop.WaitOne();
      Stop();
    }

    public void Start()
    {
      var section = SchedulerSection.DefaultSection;

      var rng = new Random();

      foreach(SchedulerTask st in section.Tasks)
      {
        if(st.Enabled)
        {
          Func<ITaskTraceContext, WaitHandle, object> action = null;

          // Action falls back to Name when empty, and the name selects a registered action or a
          // method on the configured type.
          var name = st.Action.IsNullOrEmpty() ? st.Name : st.Action;
          if(!string.IsNullOrEmpty(name) && _actions.TryGetValue(name, out var actionInfo))
          {
            action = actionInfo.Action;
          }
          else
          {
            if(!st.Type.IsNullOrEmpty())
            {
              var type = Type.GetType(st.Type);
              // The lookup ignores case and does not check the parameter list; the call goes
              // through reflection with the context and stop handle.
              var mi = type.GetMethod(name, BindingFlags.Static | BindingFlags.IgnoreCase | BindingFlags.Public);
              if(mi != null)
              {
                action = (a, b) =>
                {
                  return mi.Invoke(null, new object[] { a, b });
                };
              }
            }

            if(action == null)
            {
              // Timers already created for earlier tasks stay in _timers and keep running after
              // this throws.
              throw new KeyNotFoundException("Scheduler action '" + name + "' is unknown");
            }
          }

          // let the configuration file decide the start delay for the action; otherwise
          // start halfway through the period.
          var delayInMilliseconds = st.StartDelay.HasValue ? (long)st.StartDelay.Value.TotalMilliseconds : Math.Max(0L, (long)(st.Period.TotalMilliseconds / 2.0));

          // always throw in a random wait
          delayInMilliseconds += rng.Next(1000, 15000);

          // With a 10-minute period and no StartDelay the first run comes after 300000 ms plus a
          // random 1000 to 14999 ms; TaskName falls back to Action when Name is empty.
          var ra = new RunningAction
          {
            Action = action,
            Parameters = st.Parameters,
            Period = st.Period,
            TaskName = string.IsNullOrEmpty(st.Name) ? st.Action : st.Name,
            Scheduler = this
          };

          // One-shot timer: the period is Timeout.Infinite and Run re-arms it. _stop is passed as state so a
          // callback that fires after Stop skips the action.
          ra.Timer = new Timer(ra.Run, _stop, delayInMilliseconds, Timeout.Infinite);
          _timers.Add(ra);
        }
      }
    }

    public void Stop()
    {
      // Set before disposing so callbacks already queued see the stop and skip their action.
      _stop.Set();
      foreach(RunningAction a in _timers)
      {
        // Each Dispose waits for that task's running invocation before killing its timer.
        a.Dispose();
      }
      _timers.Clear();
    }

    /// <summary>
    /// Enumerates registered actions, not running timers; the command-line task list is built from
    /// it.
    /// </summary>
    public IEnumerator<ScheduleActionInfo> GetEnumerator() { return _actions.Values.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return _actions.Values.GetEnumerator(); }
  }
}
