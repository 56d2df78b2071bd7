/*
 * Sends task messages to up to three sinks chosen at construction: the shared scheduler trace
 * source, the process console, and an optional extra writer. Every Trace call feeds each enabled
 * sink, and the helper overloads all funnel into Trace(TraceEventType, string). Console output is
 * colored by severity when a real console exists, puts warnings and errors on stderr, and is
 * serialized by one static lock shared by all instances. The TextWriter overrides write straight
 * to Console.Out under that same lock.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Collections.Specialized;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Sdx.Server.Utilities
{
	public class TaskTraceConsole : TextWriter, ITaskTraceContext
	{
		readonly NameValueCollection _parameters;
		readonly object _lock = new object();
		readonly bool _verbose;
		readonly string _taskName;
		readonly TextWriter _output;
		readonly bool _trace;
		readonly bool _console;

		static readonly TraceSourceEx s_trace = TraceSourceEx.Create("Utilities.Scheduler");

		public TaskTraceConsole(string taskName, NameValueCollection p, bool verbose, bool trace)
			: this(taskName, p, output: null, options: (verbose ? TaskTraceConsoleOptions.Verbose : 0) | (trace ? TaskTraceConsoleOptions.Trace : 0) | TaskTraceConsoleOptions.Console)
		{ }

		/// <summary>
		/// Exposes the static console lock, so other code can keep its output from interleaving
		/// with these lines.
		/// </summary>
		public static object ConsoleLock => s_consoleLock;
		public TaskTraceConsole(NameValueCollection p = null, TextWriter output = null, TaskTraceConsoleOptions options = TaskTraceConsoleOptions.Console)
			: this(null, p, output, options)
		{
		}
		public TaskTraceConsole(string taskName, NameValueCollection p = null, TextWriter output = null, TaskTraceConsoleOptions options = TaskTraceConsoleOptions.Console)
		{
			_trace = options.Has(TaskTraceConsoleOptions.Trace);
			_parameters = p ?? new NameValueCollection();
			_verbose = options.Has(TaskTraceConsoleOptions.Verbose);
			_taskName = taskName;
			_console = options.Has(TaskTraceConsoleOptions.Console);
			_output = output;
			// Passing Console.Out is treated as asking for the console sink, so each line is
			// printed once and still gets coloring and stderr routing.
			if (output == Console.Out)
			{
				_console = true;
				_output = null;
			}
		}
		/// <summary>
		/// Cached probe result: -1 not yet probed, 1 real console, 0 none.
		/// </summary>
		static int s_realConsole = -1;

		public static bool HasRealConsole
		{
			get
			{
				if (s_realConsole == -1)
				{
					try
					{
						// If either property read throws, only coloring is disabled; text is still
						// written.
						_ = Console.Title; // this throws if there is no real console
						_ = Console.BufferWidth;
						s_realConsole = 1;
					}
					catch (Exception)
					{
						s_realConsole = 0;
					}
				}

				return s_realConsole == 1;
			}
		}

		public NameValueCollection Parameters => _parameters;

		public void Trace(TraceEventType eventType, string text)
		{
			// Start and Stop map to StageContent and Critical maps to StageError, while
			// Information and any other unlisted type fall to StageAudit.
			if (_trace)
				s_trace.Trace(eventType switch
				{
					TraceEventType.Verbose or TraceEventType.Start or TraceEventType.Stop => SchedulerEventCode.StageContent,
					TraceEventType.Error or TraceEventType.Critical => SchedulerEventCode.StageError,
					TraceEventType.Warning => SchedulerEventCode.StageWarning,
					_ => SchedulerEventCode.StageAudit
				}, _taskName, text);

			if (_console)
				consoleWrite(eventType, text);

			// The extra writer gets every message, including verbose ones that the console path
			// drops when verbose is off.
			_output?.WriteLine(text);
		}

		public void Trace(TraceEventType eventType, string text, params object[] inserts)
		{
			// Text is formatted only when inserts are given, so a message without inserts passes
			// through untouched.
			var text2 = inserts.Length == 0
				? text
				: SquareTraceConvertor.Format(text, inserts);
			Trace(eventType, text2);
		}

		public void TraceVerbose(string text, params object[] p)
		{
			Trace(TraceEventType.Verbose, text, p);
		}

		public void TraceInfo(string text, params object[] p)
		{
			Trace(TraceEventType.Information, text, p);
		}

		public void TraceWarning(string text, params object[] p)
		{
			Trace(TraceEventType.Warning, text, p);
		}

		public void TraceError(string text, params object[] p)
		{
			Trace(TraceEventType.Error, text, p);
		}

		public void TraceVerbose(string text)
		{
			Trace(TraceEventType.Verbose, text);
		}

		public void TraceInfo(string text)
		{
			Trace(TraceEventType.Information, text);
		}

		public void TraceWarning(string text)
		{
			Trace(TraceEventType.Warning, text);
		}

		public void TraceError(string text)
		{
			Trace(TraceEventType.Error, text);
		}

		public bool IsVerbose => _verbose;

		private void consoleWrite(TraceEventType traceEventType, string text)
		{
			if (traceEventType == TraceEventType.Verbose && !_verbose)
				return;

			lock (_lock)
			{
				bool colored = false;
				// The static lock keeps each color change and its write together, so one
				// instance's color cannot leak onto another instance's line.
				lock (s_consoleLock)
				{
					try
					{
						if (HasRealConsole)
						{
							try
							{
								// Resetting first stops a color left by an earlier write from
								// carrying over, so Information prints in the default color.
								Console.ResetColor();
								switch (traceEventType)
								{
									case TraceEventType.Critical:
									case TraceEventType.Error:
									Console.ForegroundColor = ConsoleColor.Red;
									colored = true;
									break;

									case TraceEventType.Warning:
									Console.ForegroundColor = ConsoleColor.Yellow;
									colored = true;
									break;
									case TraceEventType.Verbose:
									case TraceEventType.Start:
									case TraceEventType.Stop:
									case TraceEventType.Suspend:
									case TraceEventType.Resume:
									Console.ForegroundColor = ConsoleColor.Green;
									colored = true;
									break;
								}
							}
							catch { }
						}

						if (traceEventType == TraceEventType.Error || traceEventType == TraceEventType.Critical || traceEventType == TraceEventType.Warning)
						{
							Console.Error.WriteLine(text);
						}
						else
						{
							Console.Out.WriteLine(text);
						}

					}
					finally
					{
						// Color is reset only if this call set one, and failures are ignored
						// because the text is already written.
						if (colored)
						{
							try
							{
								Console.ResetColor();
							}
							catch { }
						}
					}
				}
			}
		}

		/// <summary>
		/// These overrides skip the options and the verbose filter and write raw text to
		/// Console.Out.
		/// </summary>
		public override void WriteLine()
		{
			lock (s_consoleLock)
				Console.Out.WriteLine();
		}
		public override void Write(string value)
		{
			lock (s_consoleLock)
				Console.Out.Write(value);
		}
		public override void Write(char[] value, int index, int count)
		{
			lock (s_consoleLock)
				Console.Out.Write(value, index, count);
		}
		public override void Write(char value)
		{
			lock (s_consoleLock)
				Console.Out.Write(value);
		}

		public override Encoding Encoding => Console.Out.Encoding;

		private static readonly object s_consoleLock = new object();
	}
}
