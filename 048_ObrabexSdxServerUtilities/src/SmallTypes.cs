using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>Console control events (values of the Win32 CTRL_*_EVENT codes).</summary>
    public enum ConsoleEvent
    {
        /// <summary>
        /// The numbers must stay equal to the Win32 codes; 3 and 4 have no member.
        /// </summary>
        CtrlC = 0,
        CtrlBreak = 1,
        CtrlClose = 2,
        CtrlLogoff = 5,
        CtrlShutdown = 6,
    }

    public enum LockFileMode
    {
        Auto,
        File,
    }

    [Flags]
    public enum EscapeChars
    {
        /// <summary>
        /// These are powers of two so values combine. DN.DefaultEscapeChars leaves MultibyteChars
        /// out.
        /// </summary>
        None = 0,
        ControlChars = 1,
        SpecialChars = 2,
        MultibyteChars = 4,
    }

    public static class DN
    {
        public const EscapeChars DefaultEscapeChars = EscapeChars.ControlChars | EscapeChars.SpecialChars;
    }

    public class RDN
    {
        /// <summary>The characters RFC 4514 escapes with a backslash in a DN value.</summary>
        public static bool IsSpecialChar(char c) => ",+\"\\<>;=#".IndexOf(c) >= 0;
    }

    public enum CachePriority
    {
        /// <summary>
        /// Normal is first, so default(CachePriority) is Normal; the order is not a ranking.
        /// </summary>
        Normal,
        Low,
        High,
        NotRemovable,
    }

    public interface ISimpleCacheBackend
    {
        object Get(string key);
        void Insert(string key, object value, DateTime absoluteExpiration, CachePriority priority);
        void Remove(string key);
    }

    public interface ISimpleCache
    {
        ISimpleCache CreateSimilar(string id);
        void Clear();
        void Insert(string key, object data, TimeSpan? ttl = null, CachePriority? priority = null);
        void Remove(string key);
        T Get<T>(string key);
        T Get<T>(string key, Func<T> retrieve, TimeSpan? ttl = null, CachePriority? priority = null);
        System.Threading.Tasks.Task<T> GetAsync<T>(string key, Func<System.Threading.Tasks.Task<T>> retrieve = null, TimeSpan? ttl = null, CachePriority? priority = null);
    }

    /// <summary>A dictionary whose entries expire at an absolute UTC time (default: now + the ttl given).</summary>
    public class TimedCache<TKey, TValue>
    {
        /// <summary>
        /// Key holds the value and Value holds the UTC expiry.
        /// </summary>
        private readonly Dictionary<TKey, KeyValuePair<TValue, DateTime>> _items = new Dictionary<TKey, KeyValuePair<TValue, DateTime>>();
        private readonly TimeSpan _ttl;

        public TimedCache(TimeSpan defaultTtl) { _ttl = defaultTtl; }

        public TValue Get(TKey key, TValue defaultValue)
        {
            lock (_items)
            {
                if (_items.TryGetValue(key, out var e))
                {
                    // An entry is valid only while its expiry lies after now. Expired entries are
                    // removed only when Get meets them; nothing sweeps the dictionary.
                    if (e.Value > DateTime.UtcNow) return e.Key;
                    _items.Remove(key);
                }
                return defaultValue;
            }
        }

        public void Put(TKey key, TValue value, DateTime? expiresUtc = null)
        {
            // An explicit expiry is used as given and compared with UtcNow, so it must be UTC.
            lock (_items) _items[key] = new KeyValuePair<TValue, DateTime>(value, expiresUtc ?? DateTime.UtcNow.Add(_ttl));
        }

        public void Remove(TKey key)
        {
            lock (_items) _items.Remove(key);
        }

        /// <summary>Returns the cached value, or computes, stores and returns it.</summary>
        public TValue GetCallback(TKey key, Func<TKey, TValue> create)
        {
            lock (_items)
            {
                if (_items.TryGetValue(key, out var e) && e.Value > DateTime.UtcNow) return e.Key;
                // Create runs while the lock is held, so other callers wait for it. Put can take
                // the same lock again because Monitor locks are reentrant.
                var v = create(key);
                Put(key, v);
                return v;
            }
        }
    }

    /// <summary>A performance counter that stays disabled until Init finds it in its category.</summary>
    public class PerfCounter
    {
        private PerformanceCounter _counter;

        public PerfCounter(string counterName, string counterHelp, PerformanceCounterType counterType)
        {
            CounterName = counterName;
            CounterHelp = counterHelp;
            CounterType = counterType;
        }

        public string CounterName { get; }
        public string CounterHelp { get; }
        public PerformanceCounterType CounterType { get; }
        public bool IsEnabled => _counter != null;

        public bool Init(string categoryName)
        {
            try
            {
                // Init never creates the counter. A missing category throws and is caught, leaving
                // the counter disabled.
                if (!PerformanceCounterCategory.CounterExists(CounterName, categoryName)) return false;
                // Passing false opens the counter writable, as Increment and Decrement need.
                _counter = new PerformanceCounter(categoryName, CounterName, false);
                return true;
            }
            catch (Exception)
            {
                _counter = null;
                return false;
            }
        }

        /// <summary>
        /// While the counter is disabled these do nothing and return 0.
        /// </summary>
        public long Increment() => _counter?.Increment() ?? 0;
        public long IncrementBy(long value) => _counter?.IncrementBy(value) ?? 0;
        public long Decrement() => _counter?.Decrement() ?? 0;

        public void Close()
        {
            // Exchange makes repeated or concurrent Close calls close the counter once.
            Interlocked.Exchange(ref _counter, null)?.Close();
        }
    }
}

namespace Obrabex.Sdx.Server.Utilities
{
    public class ChildProcessJobLimits
    {
        public TimeSpan? UserTimeLimit { get; set; }
    }

    /// <summary>Owns a started child process like a kill-on-close job: disposing ends the process if it still runs.</summary>
    public sealed class ChildProcessJobHandle : IDisposable
    {
        public ChildProcessJobHandle(Process process, object ownJob)
        {
            Process = process ?? throw new ArgumentNullException(nameof(process));
        }

        public Process Process { get; }
        public ChildProcessJobLimits Limits { get; private set; }

        public void SetLimits(ChildProcessJobLimits limits) { Limits = limits; }

        public void Dispose()
        {
            try
            {
                // Kill throws InvalidOperationException if the process exits between the check and
                // the call. It is ignored because the process is gone either way.
                if (!Process.HasExited) Process.Kill();
            }
            catch (InvalidOperationException) { }
        }
    }
}
