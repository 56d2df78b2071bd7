/*
 * Gives a tracing context with a verbose flag, name-value parameters and four trace methods taking
 * format text and arguments, plus flags that choose trace outputs.
 */
using System;
using System.Collections.Specialized;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Sdx.Server.Utilities
{
	public interface ITaskTraceContext
	{
		bool IsVerbose { get; }
		NameValueCollection Parameters { get; }

		void TraceVerbose(string text, params object[] p);
		void TraceInfo(string text, params object[] p);
		void TraceWarning(string text, params object[] p);
		void TraceError(string text, params object[] p);
	}

	/// <summary>
	/// The values are powers of two, so they combine: Verbose | Console is 5.
	/// </summary>
	[Flags]
	public enum TaskTraceConsoleOptions
	{
		None = 0,
		Verbose = 1,
		Trace = 2,
		Console = 4,
	}
}
