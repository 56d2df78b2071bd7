/*
 * A text writer for log files that several processes can append to at once. Text written through
 * the Write overloads is buffered until EventCompleted turns it into one message in the _completed
 * queue. flush then writes queued messages either right away or from a timer. flushTimer (re)opens
 * the file through Init, takes the chosen inter-process lock (lock file, named mutex or byte-range
 * lock), appends the messages and puts any unwritten ones back at the head of the queue. When
 * writing keeps failing it retries with growing delays and finally diverts messages to backup
 * files. Tokens in the filename template both build the path and set options such as locking,
 * flushing, rollover and critical mode.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security.AccessControl;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Security.Principal;
using System;

namespace Obrabex.Common.Diagnostics {

    /// <summary>
    /// Shared state is guarded by three locks: _lock for the file, mutex and flushing; _sbTemp for
    /// text not yet completed; and _timer for the scheduled flag. _completed is locked on its own
    /// and is always taken inside _lock.
    /// </summary>
    public sealed class SharedWriter : TextWriter {
        /// <summary>
        /// UTF-8 without a byte order mark, so appending to an existing file never inserts a BOM in
        /// the middle of it.
        /// </summary>
        private static readonly Encoding s_encoding = new UTF8Encoding(false);
        /// <summary>
        /// Characters that secureFilename replaces: the platform's invalid filename characters,
        /// path separators and wildcards, plus the other characters in this literal.
        /// </summary>
        private static readonly char[] s_notAllowedCh = (new string(Path.GetInvalidFileNameChars()) + ";:<>/\\*?\"\0\t\n\r\u202A\u202D\u202B\u202E\u202C\u2066\u2067\u2068\u2069").ToCharArray();

        /// <summary>
        /// Writers created with RegisterFlushAll that hold completed messages not yet written;
        /// FlushAll drains it, and a successful flushTimer removes the writer again.
        /// </summary>
        private static readonly HashSet<SharedWriter> s_pending = new HashSet<SharedWriter>();

        /// <summary>
        /// Auto is only a starting state: Init resolves it from the platform and path into one of
        /// the concrete methods.
        /// </summary>
        private enum SharedWriterLockMethod {
            None,
            LockFile,
            Mutex,
            RegionLock,
            Auto
        }

        /// <summary>
        /// Auto is resolved by Init; Postpone makes flush(false) hand the write to the timer
        /// instead of writing on the caller's thread.
        /// </summary>
        private enum SharedWriterPostponeFlush {
            Immediate,
            Postpone,
            Auto
        }

        public override Encoding Encoding { get { return s_encoding; } }

        private string _filenameTemplate;
        /// <summary>
        /// When set, flushTimer passes _lastInitUtc to Init rather than the current time, so the
        /// period and clock checks never reopen the file on their own.
        /// </summary>
        private bool _explicitInit;
        private SharedWriterLockMethod _lockMethod = SharedWriterLockMethod.None;
        private bool _registerFlush;
        private SharedWriterPostponeFlush _postponeFlush = SharedWriterPostponeFlush.Auto;

        private Mutex _mutex;
        /// <summary>
        /// Local and UTC rollover times set by a newlog token; Init reopens the file once the
        /// current time passes either one.
        /// </summary>
        private DateTime? _newlogAt = null;
        private DateTime? _newlogAtUtc = null;

        private string _currentFilename;
        /// <summary>
        /// Part of the backup file name, created on the first backup after each open and reused so
        /// later failures append to the same backup file.
        /// </summary>
        private string _backupSuffix;
        /// <summary>
        /// Second backup location, used only in critical mode; null turns that step off.
        /// </summary>
        private string _backupDir;

        private FileStream _fs;
        private readonly Timer _timer;

        /// <summary>
        /// Set by a critical token. It makes constructor failures propagate, allows the second
        /// backup location, and keeps messages queued when a backup fails.
        /// </summary>
        private bool _critical = false;
        /// <summary>
        /// True while a timer run is pending, so repeated postponed flushes schedule only one run.
        /// </summary>
        private bool _flushTimerScheduled = false;
        /// <summary>
        /// Number of failed flush attempts in a row. It indexes _lockRetries and is reset to 0
        /// after a successful write.
        /// </summary>
        private int _flushAttemptNo = 0;

        /// <summary>
        /// MinValue until the first open, so the first Init always counts the period as elapsed.
        /// </summary>
        private DateTime _lastInitUtc = DateTime.MinValue;

        /// <summary>
        /// Holds text from the Write overloads until EventCompleted turns it into one message.
        /// </summary>
        private readonly StringBuilder _sbTemp = new StringBuilder(65536);
        /// <summary>
        /// Completed messages waiting to be written, oldest first; failed writes put theirs back at
        /// the front.
        /// </summary>
        private readonly List<string> _completed = new List<string>();
        private readonly object _lock = new object();
        /// <summary>
        /// Runs from the first attempt of a failing series until a success, so flushTimer can tell
        /// how long writing has been failing.
        /// </summary>
        private readonly Stopwatch _flushAttemptTimer = new Stopwatch();

        /// <summary>
        /// Retry delays for the timer after failures. The index is the attempt count, capped at the
        /// last entry, so after seven failures every retry waits 10 s.
        /// </summary>
        private readonly TimeSpan[] _lockRetries = new TimeSpan[] {
            TimeSpan.FromMilliseconds(10),
            TimeSpan.FromMilliseconds(50),
            TimeSpan.FromMilliseconds(200),
            TimeSpan.FromMilliseconds(500),
            TimeSpan.FromMilliseconds(1000),
            TimeSpan.FromMilliseconds(5000),
            TimeSpan.FromMilliseconds(10000)
        };

        /// <summary>
        /// Default 3 minutes and can be changed by an init token. It serves as the interval for
        /// reopening the file, the timer period and the failure time before backups start.
        /// </summary>
        private TimeSpan _initPeriod = TimeSpan.FromMinutes(3);

        /// <summary>
        /// Option flags pick shared locking, registration for FlushAll and when Init runs. Without
        /// InitImmediately the file is first opened by the first flush.
        /// </summary>
        public SharedWriter(string filenameTemplate, SharedWriterOptions options) {
            // Created with an infinite due time, so the callback never runs until flush schedules
            // it in postpone mode.
            _timer = new Timer(_ => flushTimer(FlushReason.Timer), null, Timeout.Infinite, (int) _initPeriod.TotalMilliseconds);
            _filenameTemplate = filenameTemplate;
            _lockMethod = ((SharedWriterOptions.SharedByDefault & options) != 0
                ? SharedWriterLockMethod.Auto
                : SharedWriterLockMethod.None
              );
            _registerFlush = (options & SharedWriterOptions.RegisterFlushAll) != 0;
            // Default backup folder: Bkplog under the temp path, then the sanitized process name;
            // a backup token can replace it.
            _backupDir = Path.Combine(Path.GetTempPath(), "Bkplog\\" + secureFilename(s_processInfo.Value.ProcessName));
            try {
                if ((options & SharedWriterOptions.InitExplicit) != 0) {
                    _explicitInit = true;
                }
                if ((options & SharedWriterOptions.InitImmediately) != 0) {
                    Init(DateTime.UtcNow);
                }
            } catch {
                // _critical can only be true here if the template's critical token was applied by
                // ExpandName inside Init before the failure; otherwise construction swallows the
                // error.
                if (_critical) {
                    throw;
                }
            }
        }

        /// <summary>
        /// Replaces every disallowed character with '_'. For example "a:b/c" becomes "a_b_c". Null
        /// is returned unchanged.
        /// </summary>
        private static string secureFilename(string value) {
            if (value != null) {
                int ix;
                // Each Replace removes all copies of the character found, so the loop runs once
                // per distinct disallowed character.
                while ((ix = value.IndexOfAny(s_notAllowedCh)) != -1) {
                    value = value.Replace(value[ix], '_');
                }
            }
            return value;
        }

        /// <summary>
        /// The finalizer still runs Dispose(false), which attempts a final flush and closes the
        /// file.
        /// </summary>
        ~SharedWriter() {
            Dispose(false);
        }

        public string FilenameTemplate {
            get { return _filenameTemplate; }
        }

        /// <summary>
        /// Opens or reopens the log file when needed. Must be called before any write; flushTimer
        /// calls it on every attempt, under _lock.
        /// </summary>
        public void Init(DateTime utcNow) {
            lock (_lock) {
                // Reopen if there is no stream, the clock moved back, the init period has passed,
                // or a local or UTC rollover time has been reached. For example, opened at 10:00
                // with the default period, a flush at 10:03:01 reopens and re-expands the name.
                if (_fs == null
                    || _lastInitUtc > utcNow
                    || utcNow - _lastInitUtc > _initPeriod
                    || _newlogAt.HasValue && _newlogAt.Value < utcNow.ToLocalTime()
                    || _newlogAtUtc.HasValue && _newlogAtUtc.Value < utcNow
                    ) {
                    // Closing also clears both rollover times, so only a newlog token in the next
                    // expansion can set them again.
                    closeFileStream();

                    // Expanding the name also applies the template's option tokens to this
                    // writer's fields, so the lock, flush and rollover settings below come from
                    // this call.
                    string newfilename = ExpandName(utcNow, false);
                    try {
                        _currentFilename = Path.GetFullPath(newfilename);
                        // A new file starts without a backup suffix, so backups for it get a new
                        // name.
                        _backupSuffix = null;
                    } catch {
                        throw new FileNotFoundException(newfilename);
                    }

                    string dir = Path.GetDirectoryName(_currentFilename);
                    if (!Directory.Exists(dir)) {
                        Directory.CreateDirectory(dir);
                    }

                    // Append mode with ReadWrite and Delete sharing lets other processes open,
                    // write and delete the file while this handle stays open.
                    _fs = new FileStream(_currentFilename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                    _lastInitUtc = utcNow;

                    // Once resolved, Auto stays resolved until a lock token sets it back to Auto.
                    if (_lockMethod == SharedWriterLockMethod.Auto) {
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
                            // On Windows: a UNC path to a host under .core.windows.net or
                            // .storage.azure.net gets byte-range locking, other UNC paths get a
                            // lock file, and local paths get a named mutex. On other platforms a
                            // lock file is always used.
                            _lockMethod = Regex.IsMatch(_currentFilename, @"^\\\\.*?(\.core\.windows\.net|\.storage\.azure\.net)\\", RegexOptions.IgnoreCase)
                                ? SharedWriterLockMethod.RegionLock
                                : _currentFilename.StartsWith(@"\\")
                                    ? SharedWriterLockMethod.LockFile
                                    : SharedWriterLockMethod.Mutex;
                        } else {
                            _lockMethod = SharedWriterLockMethod.LockFile;
                        }
                    }

                    // Windows UNC paths postpone writes to the timer; local paths and other
                    // platforms write right away.
                    if (_postponeFlush == SharedWriterPostponeFlush.Auto) {
                        if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
                            _postponeFlush = _currentFilename.StartsWith(@"\\")
                                ? SharedWriterPostponeFlush.Postpone
                                : SharedWriterPostponeFlush.Immediate;
                        } else {
                            _postponeFlush = SharedWriterPostponeFlush.Immediate;
                        }
                    }

                    // The mutex is tied to the current file and is closed again by
                    // closeFileStream.
                    if (_lockMethod == SharedWriterLockMethod.Mutex) {
                        initMutex(_currentFilename);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the file name from the template and applies these tokens: critical, lock or
        /// locking, init or initperiod, backup, flush and newlog. Every call, even one made only to
        /// build a wildcard pattern, sets this writer's fields again. Returning string.Empty
        /// removes a token from the name; returning null lets the static expansion handle the key.
        /// </summary>
        public string ExpandName(DateTime nowUtc, bool starVolatile) {
            DateTime now = nowUtc.ToLocalTime();
            return ExpandName(_filenameTemplate, nowUtc, starVolatile, (kv) => {
                string key = kv.Key.ToLowerInvariant();
                string value = kv.Value ?? string.Empty;

                string valueToLower = value.ToLowerInvariant();

                switch (key) {
                    case "critical":
                        // Only on, 1 or true (any case) turn critical mode on; any other value
                        // turns it off.
                        _critical = valueToLower == "on" || valueToLower == "1" || valueToLower == "true";
                        return string.Empty;
                    case "lock":
                    case "locking":
                        switch (valueToLower) {
                            case "mutex":
                                _lockMethod = SharedWriterLockMethod.Mutex;
                                break;
                            case "auto":
                                _lockMethod = SharedWriterLockMethod.Auto;
                                break;
                            case "file":
                                _lockMethod = SharedWriterLockMethod.LockFile;
                                break;
                            case "region":
                                _lockMethod = SharedWriterLockMethod.RegionLock;
                                break;
                            case "none":
                                _lockMethod = SharedWriterLockMethod.None;
                                break;
                        }
                        return string.Empty;
                    case "init":
                    case "initperiod":
                        // The value goes to TimeSpan.Parse, so a value it cannot parse throws out
                        // of ExpandName and Init.
                        _initPeriod = TimeSpan.Parse(value);
                        break;
                    case "backup":
                        // A backup token with no value clears the backup folder.
                        _backupDir = string.IsNullOrEmpty(value) ? null : ExpandName(value, nowUtc, false, null);
                        break;
                    case "flush":
                        switch (valueToLower) {
                            case "postpone":
                                _postponeFlush = SharedWriterPostponeFlush.Postpone;
                                break;
                            case "auto":
                                _postponeFlush = SharedWriterPostponeFlush.Auto;
                                break;
                            case "immediate":
                                _postponeFlush = SharedWriterPostponeFlush.Immediate;
                                break;
                        }
                        return string.Empty;
                    case "newlog":
                        switch (valueToLower) {
                            case "hour":
                            case "hourly":
                                // Next full local hour. For example, at 14:37 the file rolls over
                                // at 15:00.
                                _newlogAt = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Local).AddHours(+1);
                                break;
                            case "hourutc":
                            case "utchour":
                            case "hourlyutc":
                            case "utchourly":
                                _newlogAtUtc = new DateTime(nowUtc.Year, nowUtc.Month, nowUtc.Day, nowUtc.Hour, 0, 0, DateTimeKind.Utc).AddHours(+1);
                                break;
                            case "day":
                            case "daily":
                            // An unknown value or a bare newlog token gets daily rollover at the
                            // next local midnight.
                            default:
                                _newlogAt = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Local).AddDays(+1);
                                break;
                            case "dayutc":
                            case "utcday":
                            case "dailyutc":
                            case "utcdaily":
                                _newlogAtUtc = new DateTime(nowUtc.Year, nowUtc.Month, nowUtc.Day, 0, 0, 0, DateTimeKind.Utc).AddDays(+1);
                                break;
                            case "week":
                            case "weekly":
                                // Sunday is 0, so on a Wednesday this adds 4 days to the next
                                // Sunday midnight, and on a Sunday it adds 7.
                                _newlogAt = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Local).AddDays(7 - (int)now.DayOfWeek);
                                break;
                            case "weekutc":
                            case "utcweek":
                            case "weeklyutc":
                            case "utcweekly":
                                _newlogAtUtc = new DateTime(nowUtc.Year, nowUtc.Month, nowUtc.Day, 0, 0, 0, DateTimeKind.Utc).AddDays(7 - (int)nowUtc.DayOfWeek);
                                break;
                            case "monthly":
                            case "month":
                                // Counts one month from today's midnight. Opened on the 15th, the
                                // file rolls over at midnight on the 15th of next month.
                                _newlogAt = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0, DateTimeKind.Local).AddMonths(+1);
                                break;
                            case "monthutc":
                            case "utcmonth":
                            case "monthlyutc":
                            case "utcmonthly":
                                _newlogAtUtc = new DateTime(nowUtc.Year, nowUtc.Month, nowUtc.Day, 0, 0, 0, DateTimeKind.Utc).AddMonths(+1);
                                break;
                        }
                        return string.Empty;
                }
                // init and backup also end up here; the static expansion does not know them, so
                // they too are removed from the name.
                return null;
            }
            );
        }

        /// <summary>
        /// Process id, name and machine name, read once from the current process.
        /// </summary>
        public class ProcessInfo {

            public readonly string ProcessName;
            public readonly int ProcessId;
            public readonly string MachineName;

            public ProcessInfo() {
                using (Process process = Process.GetCurrentProcess()) {
                    ProcessId = process.Id;
                    ProcessName = process.ProcessName;
                    MachineName = process.MachineName;
                }
            }
        }

        /// <summary>
        /// Built on first use and then shared, so the process lookup happens only once.
        /// </summary>
        private static readonly Lazy<ProcessInfo> s_processInfo = new Lazy<ProcessInfo>(() => { return new ProcessInfo(); });

        public static ProcessInfo ProcessInformation { get { return s_processInfo.Value; } }

        /// <summary>
        /// Names the mutex after the upper-cased full path, so every process using the same file,
        /// in any letter case, shares one mutex.
        /// </summary>
        private void initMutex(string fn) {
            long h = 1431655765;
            string tmp = fn.ToUpperInvariant();

            for (int i = 0; i < tmp.Length; i++) {
                char ch = tmp[i];
                // h = h * 33 + ch on a long, wrapping on overflow; the file name is also added to
                // the mutex name.
                h = ((h << 5) + h) + ch;
            }

            bool createdNew;
            var security = new MutexSecurity();
            // Everyone gets full control, so processes running under other accounts can open the
            // same mutex.
            security.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow));

            // The Global\ prefix makes the mutex visible across all Windows sessions, not just the
            // caller's.
            string mutexName = @"Global\SharedWriter_" + h + "_" + Path.GetFileName(fn);

            _mutex = new Mutex(initiallyOwned: false, name: mutexName, createdNew: out createdNew, mutexSecurity: security);
        }

        /// <summary>
        /// Creates the event source on first use if it does not exist yet; creating it can fail
        /// without enough rights, which WriteEventLog catches.
        /// </summary>
        private static readonly Lazy<EventLog> s_eventLog = new Lazy<EventLog>(() => {
            using (Process process = Process.GetCurrentProcess()) {
                string eventSource = "Diagnostics." + process.ProcessName;

                if (!EventLog.SourceExists(eventSource)) {
                    EventLog.CreateEventSource(eventSource, "Application");
                }

                return new EventLog("Application") { Source = eventSource };
            }
        });

        /// <summary>
        /// Appends the formatted exception to the message. Information and Warning map to the same
        /// entry types; every other type is written as Error. Returns false rather than throwing.
        /// </summary>
        public static bool WriteEventLog(int eventId, string message, Exception ex, TraceEventType type = TraceEventType.Error) {
            try {
                if (ex != null) {
                    message += SquareTraceConvertor.FormatException(ex, false);
                }
                s_eventLog.Value.WriteEntry(message, type == TraceEventType.Information
                    ? EventLogEntryType.Information
                    : type == TraceEventType.Warning
                        ? EventLogEntryType.Warning
                        : EventLogEntryType.Error
                    , eventId);
                return true;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Replaces {key}, {key:value} or {key=value} tokens. translate gets the first chance at
        /// each token. starVolatile turns pid, time and guid into "*" so the result can serve as a
        /// wildcard pattern. Unknown keys expand to an empty string.
        /// </summary>
        public static string ExpandName(string template, DateTime nowUtc, bool starVolatile = false, Func<KeyValuePair<string, string>, string> translate = null) {

            // Values match only word characters, so a token value cannot hold path separators,
            // colons or dots.
            return Regex.Replace(template, @"\{(?'key'[-%_\w]+)((:|=)(?'value'\w+))?\}", me => {

                string key = me.Groups["key"].Value;
                // An absent value group gives an empty string, which time formats treat as the
                // default pattern.
                string value = me.Groups["value"].Value ?? string.Empty;

                string s = translate == null ? null : translate(new KeyValuePair<string, string>(key, value));

                if (s != null) {
                    return s;
                }

                switch (key.ToLowerInvariant()) {
                    case "process":
                    case "processname":
                        return s_processInfo.Value.ProcessName;
                    case "pid":
                        // {time:yyyyMMdd} formats the local time; without a format it gives for
                        // example 20240131-235900.
                        return starVolatile ? "*" : s_processInfo.Value.ProcessId.ToString();
                    case "machine":
                    case "machinename":
                    case "computername":
                        return Environment.MachineName;
                    case "time":
                        return starVolatile ? "*" : nowUtc.ToLocalTime().ToString(string.IsNullOrEmpty(value) ? "yyyyMMdd-HHmmss" : value);
                    case "timeutc":
                    case "utctime":
                        return starVolatile ? "*" : nowUtc.ToString(string.IsNullOrEmpty(value) ? "yyyyMMdd-HHmmss" : value);
                    case "guid":
                        return starVolatile ? "*" : Guid.NewGuid().ToString("n");
                    case "username":
                        return Environment.UserName;
                    case "domainname":
                        return Environment.UserDomainName;
                    case "commonappdata":
                        return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    case "localappdata":
                        return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    case "programdata":
                        return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    case "programfiles":
                        return Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                    case "temp":
                        return Path.GetTempPath();
                }
                // {%NAME%} reads an environment variable and {%NAME%=fallback} uses fallback when
                // it is missing or empty.
                if (key.StartsWith("%") && key.EndsWith("%")) {
                    key = key.Trim('%');
                    string val = Environment.GetEnvironmentVariable(key);
                    if (string.IsNullOrEmpty(val)) {
                        val = value;
                    }
                    return val;
                }
                return "";
            });
        }

        public void ExplicitFlush() {
            flush(true);
        }

        /// <summary>
        /// A forced flush, or any flush when not postponing, writes on the calling thread;
        /// otherwise the timer runs once right away and then every init period until it is stopped.
        /// </summary>
        private void flush(bool force, FlushReason reason = FlushReason.Force) {
            if (force || _postponeFlush != SharedWriterPostponeFlush.Postpone) {
                flushTimer(reason);
            } else {
                lock (_timer) {
                    if (!_flushTimerScheduled) {
                        // A due time of zero starts the write on a pool thread immediately; the
                        // period keeps retrying until flushTimer stops it by clearing the flag.
                        _timer.Change(TimeSpan.Zero, _initPeriod);
                        _flushTimerScheduled = true;
                    }
                }
            }
        }

        public FileStream CurrentFileStream {
            get { return _fs; }
        }

        /// <summary>
        /// Writes out every registered writer with Final reason, so failures go straight to backup.
        /// The time limit is checked after each writer, so at least one is always attempted; errors
        /// are ignored.
        /// </summary>
        public static void FlushAll(TimeSpan? maxDelay = null) {
            SharedWriter[] pending;

            lock (s_pending) {
                pending = s_pending.ToArray();
            }

            Stopwatch sw = Stopwatch.StartNew();
            foreach (var sw2 in pending) {
                try {
                    sw2.flush(true, FlushReason.Final);
                    if (maxDelay.HasValue && maxDelay.Value < sw.Elapsed) {
                        break;
                    }
                } catch {
                }
            }
        }
        private enum FlushReason {
            Force,
            Final,
            Timer
        }
        /// <summary>
        /// Marks the method for constrained execution, so the finally that releases the mutex and
        /// puts back unwritten messages runs reliably.
        /// </summary>
        [ReliabilityContract(Consistency.WillNotCorruptState, Cer.MayFail)]
        private void flushTimer(FlushReason reason) {
            // Clearing the flag first lets a flush during this run schedule another timer run.
            if (reason == FlushReason.Timer) {
                lock (_timer) {
                    _flushTimerScheduled = false;
                }
            }
            lock (_lock) {
                Queue<string> toFlush;

                // Takes a snapshot so that writers can keep completing messages while the file is
                // written.
                lock (_completed) {
                    toFlush = new Queue<string>(_completed);
                    _completed.Clear();
                }
                bool unlocked = false;
                FileStream fs_lock = null;

                // The delay for the next timer retry is chosen before the count goes up. The first
                // failure retries after 10 ms and the third after 200 ms.
                TimeSpan delay = _lockRetries[Math.Min(_flushAttemptNo, _lockRetries.Length - 1)];
                _flushAttemptNo++;

                // Runs only for the first attempt of a failing series, so Elapsed measures the
                // whole time writing has been failing.
                if (!_flushAttemptTimer.IsRunning) {
                    _flushAttemptTimer.Start();
                }

                RuntimeHelpers.PrepareConstrainedRegions();

                bool done = false;
                try {
                    // Reopens the file if it is due; a failure here goes to the catch like any
                    // write error.
                    Init(_explicitInit ? _lastInitUtc : DateTime.UtcNow);

                    if (_fs != null && toFlush.Count > 0) {
                        if (_lockMethod == SharedWriterLockMethod.LockFile) {
                            // File.Create opens the lock file without sharing, so a second process
                            // holding it gets an IOException. DeleteOnClose removes the file when
                            // it is disposed in the finally.
                            fs_lock = File.Create(_currentFilename + ".lock", 128, FileOptions.DeleteOnClose);
                        } else if (_mutex != null) {
                            try {
                                // If the 20 s wait times out, the return still runs the finally,
                                // which puts the messages back and reschedules the timer.
                                unlocked = _mutex.WaitOne(20000);
                                if (!unlocked) {
                                    return;
                                }
                            } catch (AbandonedMutexException) {
                                unlocked = true;
                            }
                        }

                        bool useRegionLock = _lockMethod == SharedWriterLockMethod.RegionLock;
                        int totalLength = 0;

                        // The total size is only counted after the retry table is used up, so the
                        // 10 MB check below applies only after repeated failures.
                        if (_flushAttemptNo >= _lockRetries.Length) {
                            foreach (string msg in toFlush) {
                                totalLength += msg.Length;
                            }
                        }
                        if (useRegionLock) {
                            // After failing for longer than the init period, or with over 10 M
                            // characters waiting, this tries to release a range from offset 0 to
                            // past the end on this stream and ignores failure.
                            if (_flushAttemptTimer.Elapsed > _initPeriod || totalLength > 10 * 1024 * 1024) {
                                try {
                                    _fs.Unlock(0, _fs.Length + 1000000000000L);
                                } catch {
                                }
                            }
                        }

                        int sleep = 30;

                        // Byte-range locking gets four tries (attempt 3 to 0); other methods get
                        // one.
                        for (int attempt = useRegionLock ? 3 : 0; attempt >= 0; attempt--) {

                            long fileStart = -1;
                            bool locked = false;

                            try {
                                // Each try seeks to the current end, since other processes may
                                // have appended.
                                long end = _fs.Seek(0, SeekOrigin.End);

                                if (useRegionLock) {
                                    // Locks from 50 000 bytes before the end onward. After the
                                    // lock is held, the second seek picks up anything appended
                                    // meanwhile.
                                    fileStart = Math.Max(0, end - 50000);
                                    _fs.Lock(fileStart, 1000000000000L);
                                    locked = true;
                                    _fs.Seek(0, SeekOrigin.End);
                                }

                                // Each message is dequeued only after it is written, so a failure
                                // leaves it at the head of the queue to be put back.
                                while (toFlush.Any()) {
                                    string message = toFlush.Peek();
                                    byte[] output = s_encoding.GetBytes(message);
                                    _fs.Write(output, 0, output.Length);
                                    toFlush.Dequeue();
                                }
                                _fs.Flush();
                                break;
                            } catch (IOException ex) when (ex.HResult == unchecked((int)0x80070021) && attempt > 0) {
                                // HResult = 0x80070021 (The process cannot access the file, because another process has locked a portion of the file.)
                                Thread.Sleep(sleep);
                                // Waits of 30, 60 and 120 ms come before the last try; an error on
                                // the last try is not caught here and goes to the outer catch.
                                sleep *= 2;
                            } finally {
                                if (locked) {
                                    try {
                                        _fs.Unlock(fileStart, 1000000000000L);
                                    } catch {
                                    }
                                }
                            }
                        }
                    }
                    _flushAttemptNo = 0;
                    _flushAttemptTimer.Reset();
                    done = true;
                } catch (Exception ex) {
                    try {
                        int totalLength = 0;
                        foreach (string msg in toFlush) {
                            totalLength += msg.Length;
                        }
                        if (reason == FlushReason.Final
                            || _flushAttemptTimer.Elapsed > _initPeriod
                            || _flushAttemptNo >= _lockRetries.Length
                            || totalLength > 300 * 1024 * 1024) {
                            saveBackup(toFlush, ex);
                            // Outside critical mode anything the backup could not write is
                            // dropped; in critical mode it stays queued for later retries.
                            if (!_critical) {
                                toFlush.Clear();
                            }
                        }
                    } catch {
                        WriteEventLog(7902, "Failed to write log [" + _currentFilename + "]. Exception: ", ex);
                    }
                } finally {
                    if (fs_lock != null) {
                        fs_lock.Dispose();
                    }
                    // Unwritten messages go back in front of any completed since the snapshot,
                    // keeping their order.
                    if (toFlush.Any()) {
                        lock (_completed) {
                            _completed.InsertRange(0, toFlush);
                        }
                    }

                    if (_mutex != null && unlocked) {
                        _mutex.ReleaseMutex();
                    }
                    // A failed timer run is retried after the backoff delay; a failed direct flush
                    // waits for the next flush call.
                    if (reason == FlushReason.Timer) {
                        lock (_timer) {
                            if (!done) {
                                _timer.Change(delay, _initPeriod);
                                _flushTimerScheduled = true;
                            }
                        }
                    }
                    // After a successful flush the writer leaves the FlushAll set until
                    // EventCompleted adds it again.
                    if (done && _registerFlush) {
                        lock (s_pending) {
                            s_pending.Remove(this);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Tries to write the messages to a backup file next to the log, and in critical mode to
        /// the backup folder as well. Each message is dequeued once written. Writes a .err file and
        /// an event log entry for both outcomes.
        /// </summary>
        private void saveBackup(Queue<string> toFlush, Exception originalException) {
            if (toFlush.Count == 0) {
                return;
            }
            string filename;
            lock (_lock) {
                filename = _currentFilename;
                // For example app.log gets app.bkp followed by the UTC time as HHmmss, 12 hex
                // digits of a GUID and .log.
                if (_backupSuffix == null) {
                    _backupSuffix = DateTime.UtcNow.ToString("HHmmss") + Guid.NewGuid().ToString("n").Substring(0, 12) + Path.GetExtension(_currentFilename);
                }
            }
            if (filename == null) {
                return;
            }
            string backupFilenameExt = Path.GetFileNameWithoutExtension(filename) + ".bkp" + _backupSuffix;

            for (int step = 0; step < 2; step++) {
                string backupFilename;
                if (step == 0) {
                    backupFilename = Path.Combine(Path.GetDirectoryName(filename), backupFilenameExt);
                } else {
                    // The second location is tried only after the first fails, and only in
                    // critical mode with a backup folder set.
                    if (_backupDir == null || !_critical) {
                        return;
                    }
                    Directory.CreateDirectory(_backupDir);
                    backupFilename = Path.Combine(_backupDir, backupFilenameExt);
                }
                try {
                    // Appending lets repeated failures with the same suffix add to one backup
                    // file.
                    using (var fs = new FileStream(backupFilename, FileMode.Append, FileAccess.Write, FileShare.Read | FileShare.Delete)) {
                        while (toFlush.Any()) {
                            string message = toFlush.Peek();
                            byte[] output = s_encoding.GetBytes(message);
                            fs.Write(output, 0, output.Length);
                            toFlush.Dequeue();
                        }
                    }
                    string explanation = "Failed to write log file [" + filename + "]. Backup log file [" + backupFilename + "] created. Original exception: ";
                    try {
                        WriteEventLog(7900, explanation, originalException, TraceEventType.Warning);
                    } catch {
                    }
                    try {
                        File.WriteAllText(backupFilename + ".err", explanation + SquareTraceConvertor.FormatException(originalException, true));
                    } catch {
                    }
                } catch (Exception ex2) {
                    string explanation2 = "Failed to write log file [" + filename + "]. Backup log file [" + backupFilename + "] failed to write as well. Exception: ";
                    lock (_lock) {
                        // Clearing the suffix makes the next backup try a new file name.
                        _backupSuffix = null;
                    }
                    try {
                        WriteEventLog(7901, explanation2, ex2);
                    } catch {
                    }
                    try {
                        File.WriteAllText(filename + ".err", explanation2 + SquareTraceConvertor.FormatException(originalException, true));
                    } catch {
                    }
                    // Messages written before the failure are already dequeued, so the next
                    // location gets only the rest.
                    continue;
                }
                return;
            }
        }


        /// <summary>
        /// Does not force: in postpone mode it only schedules the timer.
        /// </summary>
        public override void Flush() {
            flush(false);
        }

        /// <summary>
        /// The Write overloads only buffer; nothing reaches the queue until EventCompleted.
        /// </summary>
        public override void Write(char value) {
            lock (_sbTemp) {
                _sbTemp.Append(value);
            }
        }

        public override void Write(string value) {
            lock (_sbTemp) {
                _sbTemp.Append(value);
            }
        }

        public override void Write(char[] buffer, int index, int count) {
            lock (_sbTemp) {
                _sbTemp.Append(buffer, index, count);
            }
        }

        /// <summary>
        /// The caller must hold _lock. Clearing the rollover times keeps a past threshold from
        /// reopening the new file immediately.
        /// </summary>
        private void closeFileStream() {
            _newlogAt = null;
            _newlogAtUtc = null;
            if (_fs != null) {
                _fs.Close();
                _fs = null;
            }
            if (_mutex != null) {
                _mutex.Close();
                _mutex = null;
            }
        }

        /// <summary>
        /// Writes out the queue before the base Close disposes the writer.
        /// </summary>
        public override void Close() {
            flush(true, FlushReason.Force);
            base.Close();
        }

        /// <summary>
        /// Disposes the timer first so no timer run starts during the final flush. All errors are
        /// swallowed.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                GC.SuppressFinalize(this);
            }
            try {
                _timer.Dispose();
                flushTimer(FlushReason.Final);
                lock (_lock) {
                    closeFileStream();
                }

                base.Dispose(disposing);
            } catch {
            }
        }

        /// <summary>
        /// Turns buffered text into one message, registers for FlushAll if enabled and starts a
        /// flush. Without buffered text it returns and changes nothing.
        /// </summary>
        public void EventCompleted() {
            string message = null;

            lock (_sbTemp) {
                if (_sbTemp.Length == 0) {
                    return;
                }
                message = _sbTemp.ToString();
                _sbTemp.Clear();
            }

            lock (_completed) {
                _completed.Add(message);
            }

            // Registering before the flush keeps the writer in the FlushAll set until the message
            // is actually written.
            if (_registerFlush) {
                lock (s_pending) {
                    s_pending.Add(this);
                }
            }

            // Writes now unless writes are postponed, in which case the timer writes it.
            flush(false);
        }
    }
}
