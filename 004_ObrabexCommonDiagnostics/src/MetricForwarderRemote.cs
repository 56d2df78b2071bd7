/*
 * Accumulates named counters in memory and sends them, as one binary record, over an outbound
 * named pipe, either on a background timer or on demand through ForwardNow; Parse reads the same
 * record layout back. Connect must run first: it creates the value dictionary, opens the pipe and,
 * for a non-negative period, starts the thread that waits on a stop event, a flush event or the
 * period and then calls ForwardNow. Increment and Set update entries keyed by instance and uri
 * joined with a tab, under the same lock that ForwardNow holds while copying them. Sent values are
 * not cleared, so each record carries the whole accumulated set until Reset. Dispose closes the
 * pipe, then signals and joins the thread.
 */
#pragma warning disable CA1031
namespace Obrabex.Common.Diagnostics
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.IO.Pipes;
    using System.Linq;
    using System.Text;
    using System.Threading;

    public class MetricForwarderRemote : IMetricForwarder, IDisposable
    {
        public event EventHandler<EventArgs>? BeforeSend;

        /// <summary>
        /// Raised by ForwardNow after the header is written but before the values are copied under
        /// the lock, so values that handlers Set or Increment go into the same record.
        /// </summary>
        public event EventHandler<EventArgs>? CollectExtra;

        /// <summary>
        /// Raised on the forwarding thread after each ForwardNow that does not throw; Forwarded is
        /// the entry count, or -1 when another forward was already running. Exceptions from
        /// handlers are swallowed.
        /// </summary>
        public event EventHandler<EventArgsSuccess>? OnForwardingSuccess;

        /// <summary>
        /// Raised on the forwarding thread with the exception ForwardNow threw; exceptions from
        /// handlers are swallowed so the loop keeps running.
        /// </summary>
        public event EventHandler<EventArgsException>? OnForwardingError;

        public class EventArgsSuccess : EventArgs
        {
            public int Forwarded;
        }

        public class EventArgsException : EventArgs
        {
            public Exception? Exception;
        }

        /// <summary>
        /// Guards _values and the setup done in Connect; ForwardNow holds it while writing the
        /// count and entries so the two match.
        /// </summary>
        private readonly object _lock = new object();

        private readonly string _name;

        /// <summary>
        /// Each entry's ElapsedMs is read from this watch, so it counts milliseconds since the
        /// forwarder was constructed.
        /// </summary>
        private readonly Stopwatch _sinceStart = Stopwatch.StartNew();

        /// <summary>
        /// Null until Connect creates it; until then Increment and Set do nothing and Reset returns
        /// at once.
        /// </summary>
        private Dictionary<string, MetricV>? _values;

        private NamedPipeClientStream? _namedPipe;

        private Thread? _forwardThread;

        private ManualResetEvent? _stopForwardThread;

        private AutoResetEvent? _flushThread;

        private readonly CancellationTokenSource _disposeCancel = new CancellationTokenSource();

        /// <summary>
        /// A negative period starts no background thread; values from zero to one second are raised
        /// to one second in Connect.
        /// </summary>
        private TimeSpan _period;

        /// <summary>
        /// Written into every record header, together with _startedAt, so a receiver can tell
        /// records from this instance apart from others in the same process.
        /// </summary>
        private readonly Guid _correllationId;

        private readonly DateTime _startedAt;

        private readonly string _processName;

        private readonly int _processId;

        public MetricForwarderRemote(string name)
        {
            this._name = name ?? throw new ArgumentNullException(nameof(name));
            this._correllationId = Guid.NewGuid();
            this._startedAt = DateTime.UtcNow;

            // The Process object is disposed once its name and id are copied; only the copies are
            // used later.
            using (var process = Process.GetCurrentProcess())
            {
                this._processName = process.ProcessName;
                this._processId = process.Id;
            }
        }

        /// <summary>
        /// Dispose of this MetricForwarder.
        /// </summary>
        public virtual void Dispose()
        {
            // The pipe is closed before the thread is stopped, and BeforeSend handlers are
            // dropped.
            if (this._namedPipe != null)
            {
                this._namedPipe.Dispose();
                this._namedPipe = null;
            }

            this.BeforeSend = null;

            if (this._forwardThread != null)
            {
                try
                {
                    // Setting the stop event makes WaitAny in the thread return 0; cancelling the
                    // token ends an untimed ConnectAsync that may be blocking; Join waits for the
                    // thread to exit before its wait handles are disposed.
                    this._stopForwardThread!.Set();
                    this._disposeCancel.Cancel();
                    this._forwardThread.Join();
                    this._forwardThread = null;
                    this._stopForwardThread?.Dispose();
                    this._stopForwardThread = null;
                    this._flushThread?.Dispose();
                    this._flushThread = null;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Leading Int64 of every record written by ForwardNow; Parse refuses any stream whose
        /// first eight bytes differ.
        /// </summary>
        private const long Magic = 858718209L;

        /// <summary>
        /// Parse a binary MetricData record
        /// </summary>
        /// <param name="stream">The <see cref="Stream"/> to read from.</param>
        /// <returns>The <see cref="MetricSnapshot"/> that was parsed from the binary.</returns>
        public static MetricSnapshot Parse(Stream stream)
        {
            var ret = new MetricSnapshot();

            // BinaryReader reads the length of the following string.
            BinaryReader reader = new BinaryReader(stream);
            if (reader.ReadInt64() != Magic)
            {
                throw new FormatException("Unknown version");
            }

            ret.Source = reader.ReadString();
            ret.MachineName = reader.ReadString();
            ret.ProcessName = reader.ReadString();
            ret.ProcessId = reader.ReadInt32();
            ret.CorrellationId = new Guid(reader.ReadBytes(16));
            ret.StartedAt = DateTime.FromFileTimeUtc(reader.ReadInt64());
            ret.ReportTime = DateTime.FromFileTimeUtc(reader.ReadInt64());

            var length = reader.ReadInt32();

            // A bit of sanity checking...
            if (length < 0 || length > 10000)
            {
                throw new FormatException("Number of records is out of range");
            }

            // Read name value pairs
            for (var i = 0; i < length; i++)
            {
                var name = reader.ReadString();
                var elapsedMs = reader.ReadInt64();
                var value = reader.ReadInt64();

                // The name is split at its first tab: "db\tq/x" gives Instance "db" and Uri "q/x";
                // any later tabs stay in Uri, and a name without a tab fails the whole parse.
                var split = name.IndexOf('\t');
                if (split < 0)
                {
                    throw new FormatException("Incorrect record name");
                }

                ret.Measurements.Add(new MetricMeasurement()
                {
                    Instance = name.Substring(0, split),
                    Uri = name.Substring(split + 1),
                    Value = value,
                    ElapsedMs = elapsedMs,
                });
            }

            return ret;
        }

        public void Connect(Uri destination, TimeSpan period, TimeSpan timeout)
        {
            // For example 200 ms becomes 1 s and 5 s stays 5 s; a negative period is kept and
            // means no timer thread.
            if (period >= TimeSpan.Zero && period <= TimeSpan.FromSeconds(1))
            {
                period = TimeSpan.FromSeconds(1);
            }

            this._period = period;

            if (this._forwardThread != null)
            {
                throw new InvalidOperationException("Already connected");
            }

            // A null destination or an already open pipe leaves the forwarder without values or
            // thread.
            if (destination != null && this._namedPipe == null)
            {
                lock (this._lock)
                {
                    if (destination.Scheme != "pipe")
                    {
                        throw new NotSupportedException("Only pipe:// scheme is currently supported");
                    }

                    this._values = new Dictionary<string, MetricV>();
                    this._destination = destination;
                    this._timeout = timeout;
                    // Runs under the lock and can block until the pipe connects or the timeout
                    // passes; if it throws, no thread is started but _values already exists.
                    this.connectPipe();

                    // With a negative period no thread or flush event exists, so Flush does
                    // nothing and the caller must call ForwardNow itself.
                    if (this._period >= TimeSpan.Zero)
                    {
                        this._stopForwardThread = new ManualResetEvent(false);
                        this._flushThread = new AutoResetEvent(false);
                        // A background thread does not keep the process alive at exit.
                        this._forwardThread = new Thread(this.forwardThread)
                        {
                            IsBackground = true,
                        };
                        this._forwardThread.Start();
                    }
                }
            }
        }

        /// <summary>
        /// WaitAny returns 0 for stop, 1 for a Flush request and WaitTimeout when the period
        /// passes; anything but 0 leads to one forward.
        /// </summary>
        private void forwardThread()
        {
            var handles = new EventWaitHandle[] { this._stopForwardThread!, this._flushThread! };
            for (;;)
            {
                var result = WaitHandle.WaitAny(handles, this._period);
                if (result == 0)
                {
                    return;
                }

                try
                {
                    var forwarded = this.ForwardNow();
                    try
                    {
                        this.OnForwardingSuccess?.Invoke(this, new EventArgsSuccess
                        {
                            Forwarded = forwarded,
                        });
                    }
                    catch
                    {
                    }
                }
                catch (ThreadAbortException)
                {
                    // Leaves the loop instead of reporting the abort through OnForwardingError.
                    break;
                }
                catch (Exception e)
                {
                    try
                    {
                        this.OnForwardingError?.Invoke(this, new EventArgsException
                        {
                            Exception = e,
                        });
                    }
                    catch
                    {
                    }
                }
            }
        }

        private NamedPipeClientStream connectPipe()
        {
            var name = this._destination!.Host;
            if (string.IsNullOrEmpty(name))
            {
                name = ".";
            }

            var np = new NamedPipeClientStream(
                name,
                this._destination.GetComponents(UriComponents.Path, UriFormat.Unescaped),
                PipeDirection.Out,
                PipeOptions.None,
                System.Security.Principal.TokenImpersonationLevel.Identification,
                HandleInheritability.None);

            // A zero or negative timeout waits without limit; only Dispose, through
            // _disposeCancel, can end that wait.
            if (this._timeout <= TimeSpan.Zero)
            {
                np.ConnectAsync(this._disposeCancel.Token).GetAwaiter().GetResult();
            }
            else
            {
                np.Connect((int)this._timeout.TotalMilliseconds);
            }

            // Stored only after the connection succeeds, so a failed connect leaves _namedPipe
            // null and the next ForwardNow tries again.
            this._namedPipe = np;
            return np;
        }

        /// <summary>
        /// Serialises the whole record into memory and writes it to the pipe with one Write;
        /// returns the number of entries sent.
        /// </summary>
        public int ForwardNow()
        {
            try
            {
                // Only the call that raises the counter to 1 forwards; overlapping calls return -1
                // at once, and the finally block undoes every increment, including theirs.
                if (Interlocked.Increment(ref this._inForward) != 1)
                {
                    return -1;
                }

                // Reconnects when an earlier write failure or Dispose left the pipe null.
                var namedPipe = this._namedPipe ?? this.connectPipe();
                var size = 0;

                using (var stream = new MemoryStream())
                {
                    // UTF-8 without a byte order mark that throws on invalid characters; leaveOpen
                    // keeps the MemoryStream usable after the writer is disposed.
                    using (var writer = new BinaryWriter(stream, new UTF8Encoding(false, true), true))
                    {
                        writer.Write(Magic);
                        writer.Write(this._name);
                        writer.Write(Environment.MachineName);
                        writer.Write(this._processName);
                        writer.Write(this._processId);
                        writer.Write(this._correllationId.ToByteArray());
                        writer.Write(this._startedAt.ToFileTimeUtc());
                        writer.Write(DateTime.UtcNow.ToFileTimeUtc());

                        // Last chance to update metrics prior to sending them
                        if (this.CollectExtra != null)
                        {
                            this.CollectExtra(this, EventArgs.Empty);
                        }

                        lock (this._lock)
                        {
                            size = this._values!.Count;
                            writer.Write(size);
                            foreach (var kvp in this._values)
                            {
                                writer.Write(kvp.Key);
                                writer.Write(kvp.Value.ElapsedMs);
                                writer.Write(kvp.Value.Value);
                            }
                        }

                        writer.Flush();
                    }

                    // GetBuffer can be longer than the data, so the length bounds the write to the
                    // record bytes.
                    namedPipe.Write(stream.GetBuffer(), 0, (int)stream.Length);
                    namedPipe.Flush();
                }

                return size;
            }
            catch (IOException)
                when (this._namedPipe != null)
            {
                // We had writing problems with this handle, so close it.
                // Next write will reestablish the connection.
                try
                {
                    // Only when a pipe exists does this handler run: it drops the failed pipe so
                    // the next ForwardNow reconnects, then rethrows to the caller or the
                    // forwarding thread.
                    this._namedPipe?.Dispose();
                }
                catch
                {
                }

                this._namedPipe = null;

                throw;
            }
            finally
            {
                Interlocked.Decrement(ref this._inForward);
            }
        }

        private Uri? _destination;

        private TimeSpan _timeout;

        /// <summary>
        /// Number of ForwardNow calls currently inside the method; changed only with Interlocked.
        /// </summary>
        private int _inForward;

        /// <summary>
        /// Adds the specified amount to the named instance's value.
        /// </summary>
        /// <param name="instance">The metric instance name</param>
        /// <param name="uri">Metric specific uri</param>
        /// <param name="by">Amount to add.</param>
        public void Increment(string instance, string uri, long by)
        {
            // Checked once without the lock so calls before Connect skip locking, and again inside
            // it.
            if (this._values != null)
            {
                lock (this._lock)
                {
                    if (this._values != null)
                    {
                        var joined = instance + "\t" + uri;
                        MetricV mv;

                        // Adds to the stored value and restamps the time: Increment("a","b",3)
                        // twice stores 6 with the time of the second call.
                        if (this._values.TryGetValue(joined, out mv))
                        {
                            this._values[joined] = new MetricV
                            {
                                Value = by + mv.Value,
                                ElapsedMs = this._sinceStart.ElapsedMilliseconds,
                            };
                        }
                        else
                        {
                            this._values[joined] = new MetricV
                            {
                                Value = by,
                                ElapsedMs = this._sinceStart.ElapsedMilliseconds,
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the specified instance's value.
        /// </summary>
        /// <param name="instance">Name of the metric instance</param>
        /// <param name="uri">Metric uri</param>
        /// <param name="value">Value to set</param>
        public void Set(string instance, string uri, long value)
        {
            if (this._values != null)
            {
                lock (this._lock)
                {
                    if (this._values != null)
                    {
                        // Replaces any earlier value for the same instance and uri outright.
                        this._values[instance + "\t" + uri] = new MetricV
                        {
                            Value = value,
                            ElapsedMs = this._sinceStart.ElapsedMilliseconds,
                        };
                    }
                }
            }
        }

        /// <summary>
        /// A struct, so entries are replaced as a whole rather than changed in place.
        /// </summary>
        private struct MetricV
        {
            public long Value;

            public long ElapsedMs;
        }

        /// <summary>
        /// Wakes the forwarding thread early; being an AutoResetEvent, several Flush calls before
        /// it wakes cause one forward. Without a thread it does nothing.
        /// </summary>
        public void Flush()
        {
            var flush = this._flushThread;
            if (flush != null)
            {
                flush.Set();
            }
        }

        public void Reset()
        {
            lock (this._lock)
            {
                var values = this._values;
                if (values == null)
                {
                    return;
                }

                // The next record then carries a zero count until new values arrive.
                values.Clear();
            }
        }
    }
}
