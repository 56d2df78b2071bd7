/*
 * Wraps an optional ITraceSource<T> so that every log and trace call goes first to a private trace
 * source named Console and then, if present, to the wrapped log. The console source has one
 * listener that forwards events into a TaskTraceConsole, which is either passed in or built over
 * standard output. Enablement checks pass when either side is enabled. The name and scopes come
 * from the wrapped log when there is one, and from the console source otherwise.
 */
using Obrabex.Common.Diagnostics;
using System;
using System.Diagnostics;

namespace Obrabex.Sdx.Server.Utilities
{
    // This makes a Trace surce that sends to both the parent wrapped IDiagLog and a Console (which probably is also sent to the parent).
    public class ConsoleLogWrapper<T> : ITraceSource<T> where T : struct
    {
        ITraceSource<T> _baseLog;
        TraceSourceEx<T> _console;
        public TaskTraceConsole Console { get; }
        public ConsoleLogWrapper(ITraceSource<T> baseLog, SourceLevels levels, Type defaultArgumentConvertor, TaskTraceConsole console = null)
        {
            _baseLog = baseLog;
            _console = new TraceSourceEx<T>(new TraceSourceEx("Console", levels, defaultArgumentConvertor));
            var opt = TaskTraceConsoleOptions.Console;
            // The console gets the Verbose option only when the levels include Verbose; the same
            // levels also filter events in the listener below.
            if (levels.Has(SourceLevels.Verbose))
                opt |= TaskTraceConsoleOptions.Verbose;
            Console = console ?? new TaskTraceConsole("Console", null, System.Console.Out, opt);

            _console.Listeners.Add(new Listener(Console, levels));
        }

        class Listener : TraceListener
        {
            readonly ITaskTraceContext _ctx;
            readonly SourceLevels _levels;

            public Listener(ITaskTraceContext ctx, SourceLevels levels)
            {
                _ctx = ctx;
                _levels = levels;
            }
            /// <summary>
            /// Raw Write and WriteLine text goes to the console as information, without the level
            /// filter that TraceEvent applies.
            /// </summary>
            public override void Write(string message)
            {
                _ctx.TraceInfo(message);
            }

            public override void WriteLine(string message)
            {
                _ctx.TraceInfo(message);
            }
            public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
            {
                // The event type is tested as a bit of the SourceLevels mask: with levels Warning
                // (7), Critical 1, Error 2 and Warning 4 pass but Information 8 is dropped.
                if (_levels.HasFlag((SourceLevels)eventType))
                {
                    string text;
                    // Each line starts with the local time and an id padded to five characters,
                    // e.g. 14:05:09 ID=42 followed by spaces and the message.
                    text = eventCache.DateTime.ToLocalTime().ToString("HH:mm:ss") + string.Format(" ID={0,-5} ", id) + message;
                    if (eventType <= TraceEventType.Error)            // Critical, Error
                        _ctx.TraceError(text);
                    else if (eventType <= TraceEventType.Warning)
                        _ctx.TraceWarning(text);
                    else if (eventType <= TraceEventType.Information)
                        _ctx.TraceInfo(text);
                    else                                              // Verbose, Start, Stop, Suspend, Resume, Transfer
                        _ctx.TraceVerbose(text);
                }
            }
        }

        public string Name => _baseLog?.Name ?? "Console";

        public IDisposable BeginScope<TState>(TState state) => _baseLog?.BeginScope(state) ?? _console.BeginScope(state);

        public bool IsEnabled(TraceEventType logLevel) => (_baseLog?.IsEnabled(logLevel) ?? false) || _console.IsEnabled(logLevel);

        public void Log<TState>(TraceEventType logLevel, int eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // The console copy is written before the wrapped log, and a null wrapped log just
            // skips the second call.
            _console.Log(logLevel, eventId, state, exception, formatter);
            _baseLog?.Log(logLevel, eventId, state, exception, formatter);
        }
        public bool IsEnabled(T code) => (_baseLog?.IsEnabled(code) ?? false) || _console.IsEnabled(code);

        public void Trace(T code, Func<object[]> arguments)
        {
            _console.Trace(code, arguments);
            _baseLog?.Trace(code, arguments);
        }

        public void Trace(T code, params object[] arguments)
        {
            _console.Trace(code, arguments);
            _baseLog?.Trace(code, arguments);
        }

        public void Trace(TraceEventType etOverride, T code, Func<object[]> arguments)
        {
            _console.Trace(etOverride, code, arguments);
            _baseLog?.Trace(etOverride, code, arguments);
        }

        public void Trace(TraceEventType etOverride, T code, params object[] arguments)
        {
            _console.Trace(etOverride, code, arguments);
            _baseLog?.Trace(etOverride, code, arguments);
        }
    }
}
