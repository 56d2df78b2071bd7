/*
 * Provides the logging entry points used with ITraceSource, with no-op sources and per-event
 * format metadata. The Verbose and Information extension methods route plain strings, deferred
 * string delegates and state-plus-formatter calls into ITraceSource.Log, always with event id 0. A
 * null source is silently skipped. NullTraceSource and NullTraceSource<T> expose shared singletons
 * that report nothing enabled and drop every call. TraceEventFormatAttribute carries the event
 * type, format, argument count and length limit for an enum field, found either by message string
 * through a weak table or by enum value through reflection with a cache.
 */
using System;
using System.Diagnostics;

namespace Obrabex.Common.Diagnostics
{
    public static class TraceSourceExtensions
    {
        public static void LogVerbose(this ITraceSource source, string message)
        {
            // The message itself is the state, and the formatter returns it unchanged, so the
            // generic overload does all the work.
            source.LogVerbose(message, null, static (s, _) => s);
        }

        public static void LogVerbose(this ITraceSource source, Func<string> message)
        {
            // The state is a dummy 0 that the formatter ignores, so the delegate is invoked only
            // if the source actually calls the formatter.
            source.LogVerbose(0, null, (s, e) => message?.Invoke());
        }

        public static void LogVerbose<TState>(this ITraceSource source, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // The null-conditional call makes a null source a no-op instead of throwing.
            source?.Log(TraceEventType.Verbose, 0, state, exception, formatter);
        }

        public static void LogInformation(this ITraceSource source, string message)
        {
            source.LogInformation(message, null, static (s, _) => s);
        }

        public static void LogInformation(this ITraceSource source, Func<string> message)
        {
            source.LogInformation(0, null, (s, e) => message?.Invoke());
        }

        public static void LogInformation<TState>(this ITraceSource source, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            source?.Log(TraceEventType.Information, 0, state, exception, formatter);
        }

        /// <summary>
        /// Because of Conditional("DEBUG"), calls to these overloads are compiled in only when the
        /// calling code defines DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public static void LogDebug(this ITraceSource source, string message)
        {
        }

        [Conditional("DEBUG")]
        public static void LogDebug(this ITraceSource source, Func<string> message)
        {
        }

        [Conditional("DEBUG")]
        public static void LogDebug<TState>(this ITraceSource source, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            source?.Log(TraceEventType.Verbose, 0, state, exception, formatter);
        }
    }

    public class NullTraceSource : ITraceSource
    {
        private static readonly NullTraceSource s_null = new();
        /// <summary>
        /// One shared instance serves every caller, since the source holds no state.
        /// </summary>
        public static NullTraceSource Nul => s_null;
        public string Name => String.Empty;
        public IDisposable BeginScope<TState>(TState state) => null!;
        public bool IsEnabled(TraceEventType logLevel) => false;
        public void Log<TState>(TraceEventType logLevel, int eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {   // do nothing
        }
    }

    public class NullTraceSource<T> : NullTraceSource, ITraceSource<T>
        where T : struct
    {
        /// <summary>
        /// The new modifier hides the base singleton, so each closed T gets its own
        /// NullTraceSource&lt;T&gt; instance.
        /// </summary>
        private static new readonly NullTraceSource<T> s_null = new();
        public static new NullTraceSource<T> Nul => s_null;
        public bool IsEnabled(T code) => false;
        public void Trace(T code, Func<object[]> arguments)
        {
        }
        public void Trace(T code, params object[] arguments)
        {
        }
        public void Trace(TraceEventType etOverride, T code, Func<object[]> arguments)
        {
        }

        public void Trace(TraceEventType etOverride, T code, params object[] arguments)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class TraceEventFormatAttribute : Attribute
    {
        public TraceEventFormatAttribute(TraceEventType type, string format)
            : this(type, format, 0)
        {
        }

        public TraceEventFormatAttribute(TraceEventType type, string format, int arguments)
            : this(type, format, arguments, -1)
        {
        }

        public bool
            HasFields { get; set; } = true;

        public TraceEventFormatAttribute(TraceEventType type, string format, int arguments, int lengthLimit)
        {
            EventType = type;
            FormatString = format;
            ArgumentCount = arguments;
            LengthLimit = lengthLimit;
            // This overrides the true initializer on every construction path, so HasFields is true
            // only when arguments is positive. The two-argument constructor passes 0, which gives
            // false.
            HasFields = arguments > 0;
        }

        public TraceEventType
            EventType { get; set; }

        public string
            FormatString { get; set; }

        public int
            ArgumentCount { get; set; }

        public int
            LengthLimit { get; set; }

        public string
            Tag { get; set; }

        /// <summary>
        /// ConditionalWeakTable compares keys by reference, so only the same string instance that
        /// was registered finds its attribute, and entries do not keep those strings alive.
        /// </summary>
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<string, TraceEventFormatAttribute> s_stringToAttribute = new();

        internal static TraceEventFormatAttribute FindAssociatedAttribute(string message)
        {
            if (message != null)
            {
                lock (s_stringToAttribute)
                {
                    if (s_stringToAttribute.TryGetValue(message, out var value))
                    {
                        return value;
                    }
                }
            }
            return null!;
        }

        public static void RegisterAssociatedAttribute(string message, TraceEventFormatAttribute attr)
        {
            if (message != null && attr != null)
            {
                // The lock makes the check and the Add atomic, because Add throws if the key is
                // already present.
                lock (s_stringToAttribute)
                {
                    // The first registration for a string instance wins, and later ones are
                    // ignored.
                    if (!s_stringToAttribute.TryGetValue(message, out _))
                    {
                        s_stringToAttribute.Add(message, attr);
                    }
                }
            }
        }

        /// <summary>
        /// Keys are boxed enum values. Boxed values of different enum types do not compare equal,
        /// even with the same number, so types do not collide.
        /// </summary>
        static readonly System.Collections.Generic.Dictionary<ValueType, TraceEventFormatAttribute> s_formatCache = new();

        public static TraceEventFormatAttribute GetFormat<EventCode>(EventCode enumValue)
            where EventCode : struct
        {
            return GetFormat(typeof(EventCode), enumValue);
        }

        public static TraceEventFormatAttribute GetFormat(Type enumType, ValueType enumValue)
        {
            TraceEventFormatAttribute tefa;
            lock (s_formatCache)
            {
                if (s_formatCache.TryGetValue(enumValue, out var res))
                {
                    return res;
                }
            }

            // Reflection runs outside the lock, so two threads may both resolve the same value.
            // The later write then simply replaces the earlier entry.
            var name = enumValue.ToString();
            // A combined flags value formats as a list such as "A, B", which names no field. In
            // that case fi is null and the fallback below is used.
            var fi = enumType.GetField(name.Trim());
            var attrs = fi?.GetCustomAttributes(typeof(TraceEventFormatAttribute), false) as TraceEventFormatAttribute[];

            if (attrs != null && attrs.Length > 0)
            {
                // AllowMultiple is false, so at most one attribute is found and the first is
                // taken.
                tefa = attrs[0];
            }
            else
            {
                // The fallback logs at Information, uses the enum name as the format and expects
                // no arguments. It is cached like a real attribute.
                tefa = new TraceEventFormatAttribute(TraceEventType.Information, name, 0);
            }

            lock (s_formatCache)
            {
                s_formatCache[enumValue] = tefa;
            }
            return tefa;
        }
    }
}
