using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Obrabex.Common.Diagnostics
{
    /// <summary>
    /// The file cache configuration.
    /// </summary>
    public class FileCacheConfiguration
    {
        /// <summary>
        /// The file name template for the files stored locally. This is in the same DateTime and Token format as <see cref="WriteConfiguration.FilenameTemplate" />.
        /// It should also contain an embedded '*' wild card for a unique id to ensure the files are unique among all the instances of the writer.
        /// </summary>
        public string FilenameTemplate;

        /// <summary>
        /// Files older than this threshold are discarded. This might happen after failing to upload them to the cloud. The default value is 72 hours.
        /// </summary>
        public TimeSpan MaxAge = TimeSpan.FromHours(72);

        /// <summary>
        /// A file is force closed and uploaded after this inactivity period. The default value is 30 seconds.
        /// </summary>
        public TimeSpan FlushToCloudAfter = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Time from when the file is first written and uploaded before it is always closed. The default value is 60 seconds.
        /// </summary>
        public TimeSpan FlushToCloudEvery = TimeSpan.FromSeconds(60);

        /// <summary>
        /// This is how often the directory is scanned to find files that are ready to be uploaded. The default value is 60 seconds.
        /// </summary>
        public TimeSpan ScanDirectoryPeriod = TimeSpan.FromSeconds(60);

        /// <summary>
        /// This is how long after the cache is created before the directory is first scanned to find files that are ready to be uploaded. The default value is 20 seconds.
        /// </summary>
        public TimeSpan ScanDirectoryDelay = TimeSpan.FromSeconds(20);

        /// <summary>
        /// The time to complete flush to disk and file upload before <see cref="FileCache.Dispose()" /> returns. The default value is 10 seconds.
        /// </summary>
        public TimeSpan ShutdownDispose = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Wait time before shutdown when the <see cref="FileCache" /> is disposed from its finalizer. The default value is 1 second.
        /// </summary>
        public TimeSpan ShutdownFinalize = TimeSpan.FromSeconds(1);

        /// <summary>
        /// Wait time before the open file is flushed to disk where any outstanding cached writes are persisted and effectively closed. The default value is 5 seconds.
        /// </summary>
        public TimeSpan DiskFlush = TimeSpan.FromSeconds(5);

        /// <summary>
        /// The wait time between retry attempts. At the end of the list the last value is effectively used for further retries. The default value is
        /// <c>new TimeSpan[] { 1, 5, 15, 30, 60, 240 }</c> minutes.
        /// </summary>
        public TimeSpan[] RetryPeriods = new[]
        {
            TimeSpan.FromMinutes(1),
            TimeSpan.FromMinutes(5),
            TimeSpan.FromMinutes(15),
            TimeSpan.FromMinutes(30),
            TimeSpan.FromMinutes(60),
            TimeSpan.FromMinutes(240),
        }; 

        /// <summary>
        /// The maxiumum number of files that can be uploaded in parallel. The default value is 4.
        /// </summary>
        public int ParallelUploads = 4;

        /// <summary>
        /// The maximum file size threshold for files cached locally with file writes. This is a soft maximum, actual file may be larger should one event line exceed this value.
        /// The default value is 1 million bytes.
        /// </summary>
        public int MaxDiskFileSize = 1000000;
    }

    /// <summary>
    /// Allows error handling to stop retries of a file and keep a file out of the way using a 30 day retry time. Tracing is output for the upload failure.
    /// </summary>
    [Serializable]
    public class FatalUploadException : Exception
    {
        /// <summary>
        /// Construct an exception with a special exception of failing to upload a file.
        /// </summary>
        public FatalUploadException(string message, Exception inner)
            : base (message, inner)
        {
        }
    }

    /// <summary>
    /// A file cache of log data that is eventually uploaded to the cloud. The upload can be long running,
    /// and the cache class absorbs spikes in logging activity by defering the upload, which would otherwise contend with each logging operation,
    /// blocking the application. Uploading is therefore performed by the cache in its own thread, away from blocking the caller.
    /// If a file cannot be uploaded, because, say, no internet connectivity or some other transient reason, then the file is defered for upload at a later point in time.
    /// </summary>
    public sealed class FileCache : IDisposable
    {
        private const string TracePrefix = "FileCache ";
        /// <summary>
        /// Caches with the same FilenameTemplate share one directory scan timer. That timer uses
        /// the config and upload action of the cache that created it.
        /// </summary>
        private static readonly Dictionary<string, TimerInfo> s_flushTimers = new Dictionary<string, TimerInfo>();
        private class TimerInfo
        {
            public HashSet<FileCache> Caches;
            public Timer Timer;
            public TimeSpan CleanPeriod;
            public ManualResetEvent Done;
        }
        private readonly string _timerKey;
        private readonly TimerInfo _timerInfo;

        private readonly FileCacheConfiguration _config;
        private bool _disposed;
        private readonly object _lock = new object();
        private FileStream _tw;
        private int _written;
        private readonly Timer _selfFlush;
        private readonly Stopwatch _sinceFlush = new Stopwatch();
        private readonly Stopwatch _sinceFirstWrite = new Stopwatch();

        /// <summary>
        /// Construct a FileCache.
        /// </summary>
        /// <param name="config">The filecache configuration. <see cref="FileCacheConfiguration" /></param>
        /// <param name="upload">An upload action to perform from the file Stream.</param>
        public FileCache(FileCacheConfiguration config, Action<Stream> upload)
        {
            _timerKey = config.FilenameTemplate;
            _selfFlush = new Timer(flushCallback, null, Timeout.Infinite, Timeout.Infinite);
            _config = config;
            lock (s_flushTimers)
            {
                TimerInfo info;
                if (s_flushTimers.TryGetValue(_timerKey, out info))
                {
                    info.Caches.Add(this);
                }
                else
                {
                    info = new TimerInfo
                    {
                        CleanPeriod = config.ScanDirectoryPeriod,
                        Caches = new HashSet<FileCache> { this }
                    };

                    info.Timer = new Timer(tmr =>
                    {
                        // Done is read before the scan, so a handle installed while a scan is
                        // running is signalled by a later run.
                        var done = ((TimerInfo)tmr).Done;
                        // Serializes scans for this template when timer ticks overlap.
                        lock (tmr)
                        {
                            flushDirectory(((TimerInfo)tmr).Caches, config, upload);
                        }

                        // The waiter may already have disposed the handle after timing out, and
                        // setting a disposed handle throws.
                        try
                        {
                            done?.Set();
                        }
                        catch { }
                    }, info, config.ScanDirectoryDelay, config.ScanDirectoryPeriod);

                    s_flushTimers[_timerKey] = info;
                }

                _timerInfo = info;
            }
        }

        /// <summary>
        /// Appends the encoded data of one event line to the current cache file, opening a new file if none is open.
        /// Data can be any length 0 or more, but may not be null.
        /// </summary>
        /// <param name="eventDate">The date of the event used to form the filename.</param>
        /// <param name="eventId">The event Id of the event. Lines of the cache's own tracing with an event Id of 0 are skipped.</param>
        /// <param name="message">The message of the event. Cannot be null.</param>
        /// <param name="data">The encoded bytes of the line to write.</param>
        public void Append(DateTime eventDate, int eventId, string message, byte[] data)
        {
            if (_disposed)
            {
                return;
            }

            // Skips the cache's own trace lines (event id 0, "FileCache " prefix) so that its
            // error reporting does not write back into the cache. message is only read when
            // eventId is 0.
            if (eventId == 0 && message.StartsWith(TracePrefix))
            {
                return;
            }

            lock (_lock)
            {
                Init(eventDate);
                _tw.Write(data, 0, data.Length);
                _written += data.Length;
                // The first write after a close starts the disk flush clock. Later writes force
                // the data to disk at most once per DiskFlush interval.
                if (!_sinceFlush.IsRunning)
                {
                    _sinceFlush.Restart();
                }
                else
                {
                    if (_sinceFlush.Elapsed > _config.DiskFlush)
                    {
                        _tw.Flush(true);
                        _sinceFlush.Restart();
                    }
                }

                // Soft size limit. With a limit of 1000000 and writes of 400000 bytes, the third
                // write reaches 1200000 and schedules a close. The close runs on a timer thread,
                // so more appends may still land in this file first.
                if (_written > _config.MaxDiskFileSize)
                {
                    _selfFlush.Change(0, Timeout.Infinite);
                    return;
                }

                // Each write restarts the idle countdown.
                _selfFlush.Change(_config.FlushToCloudAfter, _config.FlushToCloudAfter);
            }
        }

        /// <summary>
        /// Opens a new cache file named for the given date if no file is currently open.
        /// </summary>
        /// <param name="utcNow">The current date.</param>
        public void Init(DateTime utcNow)
        {
            // Unlocked fast path. The check is repeated under the lock because Init is public and
            // may race.
            if (_tw != null)
            {
                return;
            }

            if (_disposed)
            {
                return;
            }

            lock (_lock)
            {
                if (_tw != null)
                {
                    return;
                }

                // The '*' becomes a new 32 character GUID, so every file this cache opens has its
                // own name.
                string filename = Path.GetFullPath(SharedWriter.ExpandName(_config.FilenameTemplate, utcNow, false, null).Replace("*", Guid.NewGuid().ToString("n")));
                string directory = Path.GetDirectoryName(filename);
                if (directory != null)
                {
                    Directory.CreateDirectory(directory);
                }

                // FileShare.Read lets readers open the file while it is being written, but blocks
                // the scan's exclusive open.
                _tw = new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.Read);
                _sinceFirstWrite.Start();
                _selfFlush.Change(_config.FlushToCloudAfter, _config.FlushToCloudEvery);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. An unhandled exception there would end the process, so all
        /// errors are swallowed.
        /// </summary>
        private void flushCallback(object ob)
        {
            try
            {
                lock (_lock)
                {
                    CloseCurrentFile();
                    // An infinite due time leaves the timer stopped until the next Init or Append
                    // arms it again.
                    _selfFlush.Change(-1, (int)_config.FlushToCloudEvery.TotalMilliseconds);
                }
            }
            catch { }
        }

        private static void flushDirectory(HashSet<FileCache> caches, FileCacheConfiguration config, Action<Stream> upload)
        {
            string name = SharedWriter.ExpandName(config.FilenameTemplate, DateTime.UtcNow, true, null);
            // The '*' is replaced only to get a valid directory path. The file name part keeps it,
            // so GetFiles matches the files of every instance.
            var di = new DirectoryInfo(Path.GetDirectoryName(Path.GetFullPath(name.Replace("*", "-"))));
            string template = Path.GetFileName(name);
            // Files created before this cutoff are deleted without being uploaded.
            DateTime ignoreOlder = DateTime.UtcNow - config.MaxAge;
            var ignore = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            var justClosed = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            // Open files are either closed now, if written long enough ago, or excluded by name so
            // that no file is uploaded while it is still being written.
            foreach (var fc in caches)
            {
                lock (fc._lock)
                {
                    string current = fc._tw?.Name;
                    if (current != null)
                    {
                        if (fc._sinceFirstWrite.IsRunning && fc._sinceFirstWrite.Elapsed > config.FlushToCloudAfter)
                        {
                            justClosed.Add(Path.GetFileName(current));
                            fc.CloseCurrentFile();
                        }
                        else
                        {
                            ignore.Add(Path.GetFileName(current));
                        }
                    }
                }
            }

            try
            {
                var now = DateTime.UtcNow;
                var query = di.GetFiles(template)
                    .OrderBy(x => x.CreationTimeUtc)
                    .Where(x => !ignore.Contains(x.Name) && (x.LastWriteTimeUtc <= now || justClosed.Contains(x.Name)))
                    .AsParallel();
                // Zero or less leaves PLINQ's default degree of parallelism.
                if (config.ParallelUploads > 0)
                {
                    query = query.WithDegreeOfParallelism(config.ParallelUploads);
                }

                query
                    .ForAll(fi =>
                    {
                        // Set once the file is opened exclusively. An IO or access error before
                        // that means another handle still holds the file, so it is left for the
                        // next scan unrenamed. Any failure after that, including in upload or
                        // Delete, renames the file for a retry, so a file whose Delete fails may
                        // be uploaded again.
                        bool copied = false;
                        try
                        {
                            if (fi.CreationTimeUtc > ignoreOlder)
                            {
                                // Read/write access sharing only Delete fails while a writer still
                                // holds the file open, including writers in other processes.
                                using (var fs = new FileStream(fi.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.Delete))
                                {
                                    copied = true;
                                    // Empty files are deleted without calling upload.
                                    if (fs.Length > 0)
                                    {
                                        upload(fs);
                                    }
                                }
                            }

                            // Runs after a successful upload, for an empty file, or without any
                            // upload when the file was created before the MaxAge cutoff.
                            fi.Delete();
                        }
                        catch (IOException) when (!copied)
                        {
                            // locked - will try again later
                        }
                        catch (UnauthorizedAccessException) when (!copied)
                        {
                            // locked - will try again later
                        }
                        catch (Exception exception) when (!(exception is ThreadAbortException) && !(exception is StackOverflowException))
                        {
                            var next = tryRename(config, fi, exception);
                            SharedWriter.WriteEventLog(7903, $"{TracePrefix}flush error. Next retry: [{SquareTraceConvertor.Convert(next, 50, false)}]. [{fi.FullName}] :", exception, TraceEventType.Error);
                        }
                    });
            }
            catch (Exception exception) when (!(exception is ThreadAbortException) && !(exception is StackOverflowException))
            {
                SharedWriter.WriteEventLog(7904, $"{TracePrefix}list directory error. [{di}] : ", exception, TraceEventType.Error);
            }
        }

        /// <summary>
        /// Records the attempt count in the file name as ".#N" before the next dot, and returns the
        /// time of the next attempt. With the default periods, "a.txt" becomes "a.#1.txt" and waits
        /// 1 minute. "a.#1.txt" becomes "a.#2.txt" and waits 5 minutes. From "a.#5.txt" onward
        /// every wait is 240 minutes.
        /// </summary>
        private static DateTime tryRename(FileCacheConfiguration config, FileInfo fi, Exception exception)
        {
            var regex = new Regex(@"\.#(?<attNo>\d{1,8})(?=\.)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            var match = regex.Match(fi.Name);
            int attNo = match.Success ? int.Parse(match.Groups["attNo"].Value) : 0;
            if (attNo < 0)
            {
                attNo = 0; // odd
            }

            DateTime next;
            var retryPeriods = config.RetryPeriods;
            if (retryPeriods == null || retryPeriods.Length == 0 || exception is FatalUploadException)
            {
                // Pushes the file 30 days out. With the default 72 hour MaxAge, the file is past
                // its age limit by then and is deleted without upload.
                next = DateTime.UtcNow.AddDays(30);
                attNo = Math.Min(attNo + 1, 999);
            }
            else
            {
                // The attempt number indexes the period list, and the last entry is reused once
                // the list runs out.
                next = DateTime.UtcNow.Add(retryPeriods[Math.Min(attNo, retryPeriods.Length - 1)]);
                attNo += 1;
            }

            var newFilenameSegment = ".#" + attNo.ToString(CultureInfo.InvariantCulture);

            string newFile;
            if (match.Success)
            {
                newFile = regex.Replace(fi.Name, x => newFilenameSegment);
            }
            else
            {
                newFile = Path.GetFileNameWithoutExtension(fi.Name) + newFilenameSegment + fi.Extension;
            }

            newFile = Path.Combine(fi.DirectoryName, newFile);
            try
            {
                // The retry time is stored as the file's write time before the move, and the move
                // keeps that timestamp. If either step fails the error is swallowed, so the file
                // keeps its old name and becomes eligible again on the next scan.
                fi.LastWriteTimeUtc = next;
                fi.MoveTo(newFile);
            }
            catch (Exception)
            {
                // oh well
            }

            return next;
        }

        /// <summary>
        /// Flush cache data to the current file and implicity to the disk.
        /// </summary>
        public void Flush()
        {
            if (_disposed)
            {
                return;
            }

            lock (_lock)
            {
                var file = _tw;
                if (file == null)
                {
                    return;
                }

                // Writes the stream buffer to the operating system. Unlike Flush(true) in Append,
                // it does not force the write to disk.
                file.Flush();
            }
        }

        /// <summary>
        /// Flush any outstanding cached data and close the current open file.
        /// </summary>
        public void CloseCurrentFile()
        {
            lock (_lock)
            {
                if (_tw != null)
                {
                    // Captured before the reset. Only a file that received data triggers an
                    // immediate scan.
                    var written = _written > 0;
                    _tw.Close();
                    _written = 0;
                    _tw = null;
                    _sinceFlush.Stop();
                    if (written)
                    {
                        try
                        {
                            // Scans now and restarts the scan period.
                            _timerInfo.Timer.Change(TimeSpan.Zero, _timerInfo.CleanPeriod);
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                    }
                }
            }
        }

        private void dispose(bool disposing)
        {
            try
            {
                // On a repeated Dispose the timer is already disposed and this throws inside the
                // try. The cache is also no longer in the set, so the rest does nothing.
                _selfFlush.Change(Timeout.Infinite, Timeout.Infinite);
                _selfFlush?.Dispose();
                CloseCurrentFile();
            }
            catch { }

            lock (s_flushTimers)
            {
                TimerInfo info;
                if (s_flushTimers.TryGetValue(_timerKey, out info))
                {
                    info.Caches.Remove(this);
                    // The last cache for a template runs a final scan, waits for it, and removes
                    // the timer, so a later cache with this template starts a fresh timer.
                    if (info.Caches.Count == 0)
                    {
                        using (var done = new ManualResetEvent(false))
                        {
                            info.Done = done;
                            info.Timer.Change(0, Timeout.Infinite); // kick the timer now
                            // A finalizer blocks the finalizer thread, so that wait uses the
                            // shorter ShutdownFinalize.
                            done.WaitOne(disposing ? _config.ShutdownDispose : _config.ShutdownFinalize);
                            info.Timer.Dispose();
                            s_flushTimers.Remove(_timerKey);
                        }
                    }
                }
            }

            // Set last. Append, Init and Flush read it without the lock.
            _disposed = true;
        }

        /// <summary>
        /// Dispose the file cache.
        /// </summary>
        public void Dispose()
        {
            dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose cache in the finalizer for the file cache.
        /// </summary>
        ~FileCache()
        {
            dispose(false);
        }

        /// <summary>
        /// This is a best attempt effort to do a final flush of data to disk and to upload to the cloud for all
        /// file caches in all the instance of loggers. This should be called before the application exists to ensure
        /// data has a chance to complete the upload of cached files. Files that have been uploaded are deleted, so if
        /// this completes without blocking the caller then there would be no outstanding work it which case the application can safely exit.
        /// </summary>
        /// <param name="waitDelay">How long you want the wait. If null or negative, the largest <see cref="FileCacheConfiguration.ShutdownDispose" /> of the caches is used.</param>
        /// <returns>True if all files handed over to the cache were completed. False if the method timesout and some more work is still in progress.
        /// This includes any upload work.
        /// </returns>
        public static bool FlushAndUploadAll(TimeSpan? waitDelay)
        {
            bool done = false;
            TimeSpan timeToWait;
            // Without a usable delay, done marks that the largest ShutdownDispose among the caches
            // is used instead.
            if (waitDelay != null && waitDelay.Value >= TimeSpan.Zero)
            {
                timeToWait = waitDelay.Value;
            }
            else
            {
                timeToWait = TimeSpan.Zero;
                done = true;
            }

            List<WaitHandle> wait;
            // This lock is held for the whole wait, so constructing or disposing any cache blocks
            // until this method returns.
            lock (s_flushTimers)
            {
                wait = new List<WaitHandle>();
                try
                {
                    foreach (var flusher in s_flushTimers)
                    {
                        var sync = flusher.Value.Timer;
                        bool taken = false;
                        try
                        {
                            Monitor.Enter(sync, ref taken);
                            if (flusher.Value.Caches.Count > 0)
                            {
                                foreach (var cache in flusher.Value.Caches)
                                {
                                    if (done && timeToWait < cache._config.ShutdownDispose)
                                    {
                                        timeToWait = cache._config.ShutdownDispose;
                                    }

                                    cache.CloseCurrentFile();
                                }

                                var mre = new ManualResetEvent(false);
                                flusher.Value.Done = mre;
                                wait.Add(mre);
                                flusher.Value.Timer.Change(TimeSpan.Zero, flusher.Value.CleanPeriod);
                            }
                        }
                        finally
                        {
                            if (taken)
                            {
                                Monitor.Exit(sync);
                            }
                        }
                    }

                    if (wait.Count == 0)
                    {
                        return true;
                    }

                    // WaitHandle.WaitAll accepts at most 64 handles. Groups of 60 are waited one
                    // after another, each for the full time, so 130 handles (60, 60, 10) may wait
                    // up to three times timeToWait.
                    if (wait.Count < 60)
                    {
                        return WaitAll(wait.ToArray(), timeToWait);
                    }

                    foreach (var waiters in wait.Select((handle, n) => new { n, handle })
                        .GroupBy(x => x.n / 60)
                        .Select(y => y.Select(x => x.handle).ToArray()))
                    {
                        if (!WaitAll(waiters, timeToWait))
                        {
                            return false;
                        }
                    }

                    return true;
                }
                finally
                {
                    // Handles are disposed even after a timeout. A scan that finishes later and
                    // sets one hits the callback's catch.
                    foreach (var mre in wait)
                    {
                        try
                        {
                            mre?.Dispose();
                        }
                        catch { }
                    }
                }
            }
        }

        // WaitHandle.WaitAll is not supported on an STA thread, so the handles are then waited on one at a time.
        private static bool WaitAll(WaitHandle[] handles, TimeSpan maxDelay)
        {
            try
            {
                return WaitHandle.WaitAll(handles, maxDelay);
            }
            catch (NotSupportedException)
            {
                var sw = Stopwatch.StartNew();
                foreach (var mre in handles)
                {
                    // Each handle gets the remaining time, never less than 50 ms. If the first
                    // handle takes 9.98 s of 10 s, the next still waits 50 ms.
                    var remaining = maxDelay - sw.Elapsed;
                    if (remaining.TotalMilliseconds < 50.0)
                    {
                        remaining = TimeSpan.FromMilliseconds(50);
                    }

                    if (!mre.WaitOne(remaining))
                    {
                        return false;
                    }
                }

                return true;
            }
        }

    }
}
