using System;
using System.Text;
using System.Diagnostics;
using System.Threading;
using System.Globalization;
using System.Threading.Tasks;

namespace Obrabex.Sdx.Server.Utilities
{
	public static class ProcessTools
	{
		public static string QuoteArg(string arg)
		{
			arg = arg ?? string.Empty;

			char[] output = arg.ToCharArray();
			for (int i = 0; i < output.Length; ++i)
			{
				// Control characters such as CR and LF become spaces, so a single argument can
				// never span lines; the string keeps its length.
				if (output[i] < ' ')	// remove \r\n and the like
					output[i] = ' ';
			}
			arg = new string(output);

			// An empty argument is still emitted as "" so that it stays a distinct argument rather
			// than vanishing from the command line.
			if (arg.Length == 0 || arg.IndexOfAny(s_charsToEscape) != -1)
				return "\"" + arg.Replace("\"", "\\\"") + "\"";

			return arg;
		}

		private static readonly char[] s_charsToEscape = " \t\r\n\"><|&()[]{}^=;!'+,`~%".ToCharArray();

		public static int ExecExternalConsole(string filename, string arguments, string workingDirectory, TimeSpan? timeout, out string stdOut, out string stdErr)
		{
			return ExecExternalConsole(filename, arguments, workingDirectory, limits: new ChildProcessJobLimits { UserTimeLimit = timeout }, stdOut: out stdOut, stdErr: out stdErr);
		}

		public static int ExecExternalConsole(
			string filename,
			string arguments,
			string workingDirectory,
			ChildProcessJobLimits limits,
			out string stdOut,
			out string stdErr)
		{
			return ExecExternalConsole(filename, arguments, workingDirectory, limits: limits, stdIn: null, stdOut: out stdOut, stdErr: out stdErr);
		}

		public static int ExecExternalConsole(
			string filename,
			string arguments,
			string workingDirectory,
			ChildProcessJobLimits limits,
			string stdIn,
			out string stdOut,
			out string stdErr)
		{
			// The file name goes through QuoteArg, but arguments are passed verbatim, so callers
			// must quote each one themselves.
			ProcessStartInfo startInfo = new ProcessStartInfo(QuoteArg(filename), arguments);
			// Redirecting streams requires UseShellExecute to be false.
			startInfo.UseShellExecute = false;
			startInfo.WindowStyle = ProcessWindowStyle.Hidden;
			startInfo.CreateNoWindow = true;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardError = true;
			startInfo.RedirectStandardInput = stdIn != null;

			if (workingDirectory != null)
				startInfo.WorkingDirectory = workingDirectory;

			var sbOut = new StringBuilder();
			var sbErr = new StringBuilder();

			Process p = Process.Start(startInfo) ?? throw new InvalidOperationException("Failed to start process");

			// The job handle owns the process from here on; p is re-read from it, so later calls
			// go through job.Process.
			using (var job = new ChildProcessJobHandle(p, ownJob: null))
			{
				job.SetLimits(limits);

				p = job.Process;
				p.EnableRaisingEvents = true;

				// Input is written before the output readers start, so a child that writes a lot
				// before reading stdin could fill its pipes first. It is then closed, so a child
				// that reads to the end of its input sees the end.
				if (stdIn != null)
				{
					p.StandardInput.WriteLine(stdIn);
					p.StandardInput.Close();
				}

				// Handlers run on thread-pool threads, so each builder is locked; after end of
				// stream Data is null and appends an empty line.
				p.ErrorDataReceived += (sender, args) => { lock (sbErr) sbErr.AppendLine(args.Data); };
				p.OutputDataReceived += (sender, args) => { lock (sbOut) sbOut.AppendLine(args.Data); };
				p.BeginErrorReadLine();
				p.BeginOutputReadLine();

				// A timed wait that succeeds does not wait for the redirected output to drain; the
				// untimed wait after it does.
				if (limits != null && limits.UserTimeLimit != null)
				{
					if (p.WaitForExit((int)limits.UserTimeLimit.Value.TotalMilliseconds))
						p.WaitForExit();
				}
				else
					p.WaitForExit();

				// Output is captured before the exit check, so it is collected even when a timeout
				// follows.
				lock (sbErr)
					stdErr = sbErr.ToString();
				lock (sbOut)
					stdOut = sbOut.ToString();

				// Only a timed-out wait reaches this branch; the process is killed first, then the
				// timeout is reported.
				if (!p.HasExited)
				{
					p.Kill();
					throw new TimeoutException("Process did not exit in time.");
				}

				return p.ExitCode;
			}
		}

		public static Task WaitForExitAsync(Process pg, CancellationToken cancellation)
		{
			// For cancellation support
			var processWaitObject = new ManualResetEvent(initialState: false)
			{
				SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(pg.Handle, ownsHandle: false),
			};

			var tcs = new TaskCompletionSource<bool>();
			RegisteredWaitHandle rh = null;
			rh = ThreadPool.RegisterWaitForSingleObject(
				waitObject: processWaitObject,
				callBack: delegate (object state, bool timedOut)
				{
					// After a real signal the registration is removed; the timeout is -1, so
					// timedOut is normally false.
					if (!timedOut)
						rh?.Unregister(waitObject: null);
					processWaitObject.Dispose();
					tcs.SetResult(!timedOut);
				},
				state: null,
				millisecondsTimeOutInterval: -1,
				executeOnlyOnce: true);
			// The returned task completes on exit or cancellation, whichever comes first, and
			// never faults because of cancellation.
			return Task.WhenAny(tcs.Task, TaskHelper.AsTask(cancellation));
		}

		static Lazy<int> s_count = new Lazy<int>(() =>
		{
			try
			{
				using (var process = Process.GetCurrentProcess())
				{
					// Only the low 32 bits of the affinity mask are counted, e.g. mask 0b1011
					// gives 3 processors.
					uint affinityMask = (uint)(int)process.ProcessorAffinity;
					int processorCount = 0;
					while (affinityMask != 0)
					{
						processorCount += (int)(affinityMask & 1);
						affinityMask = affinityMask >> 1;
					}
					return processorCount;
				}
			}
			catch
			{
				// Just in case because we were otherwise going to die from the static initializaton exception.
				return Environment.ProcessorCount;
			}
		});

		public static int AvailableProcessorsCount => s_count.Value;

		/**
		 * Parses a maximum thread count string.
		 *
		 * A "maximum thread count string" is an number or arithmetic expression that
		 * designates how many threads to run in parallel.
		 *
		 * The string is either blank or * or auto (any case), in which case no maximum is
		 * applied. Otherwise it is a property of the form cpu<op><number>, where cpu
		 * designates the number of CPU cores detected in the system (taking the process
		 * affinity mask into account), and <op> is any of *, /, + or -, and <number> is a
		 * floating-point number.
		 *
		 * Alternatively, the input is an integer.
		 * */
		public static int? ParseMaxThreads(string maxThreads, int min = 0, int max = 512)
		{
			string str = maxThreads;

			// Null, blank, "*" and "auto" mean no limit, shown as null.
			if (string.IsNullOrWhiteSpace(str) || str.EqualsOrdinalNoCase("*") || str.EqualsOrdinalNoCase("auto"))
				return null;

			int threads;
			if (str.StartsWith("cpu", StringComparison.OrdinalIgnoreCase))
			{
				str = str.Substring(3);

				// After "cpu" with no known operator, such as "cpu" or "cpu%2", the result is 1.
				threads = 1;
				str = str.Trim();
				int count = AvailableProcessorsCount;
				if (str.StartsWith("*"))
					threads = (int)Math.Round(count * parseDouble(str.Substring(1)), 0);
				else if (str.StartsWith("/"))
					threads = (int)Math.Round(count / parseDouble(str.Substring(1)), 0);
				else if (str.StartsWith("+"))
					threads = (int)Math.Round(count + parseDouble(str.Substring(1)), 0);
				else if (str.StartsWith("-"))
					threads = (int)Math.Round(count - parseDouble(str.Substring(1)), 0);
			}
			else
				threads = int.Parse(str, CultureInfo.InvariantCulture);

			// A negative result is read as a multiple of Environment.ProcessorCount, which ignores
			// affinity: with 8 cores, -2 gives 16; "cpu-10" on 8 cores also gives -2 and so 16.
			if (threads < 0)
				threads = -Environment.ProcessorCount * threads;

			// Clamping comes last, so every non-null result lies in [min, max].
			if (threads < min)
				threads = min;
			if (threads > max)
				threads = max;

			return threads;
		}

		/// <summary>
		/// Invariant culture means a "." decimal point whatever the server locale is.
		/// </summary>
		private static double parseDouble(string text) => double.Parse(text, CultureInfo.InvariantCulture);

		public static string FormatThreadPoolInfo()
		{
			int minW, minIoc;
			ThreadPool.GetMinThreads(out minW, out minIoc);
			int maxW, maxIoc;
			ThreadPool.GetMaxThreads(out maxW, out maxIoc);

			return $"W: {minW}-{maxW}; IOC: {minIoc}-{maxIoc}";
		}
	}
}
