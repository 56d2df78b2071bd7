using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Obrabex.Common.Diagnostics
{
    /// <summary>
    /// This is an extended version of TraceSource with support for structured events.
    /// Structured event formating is based on enumeration values carrying a format attribute.
    /// Format string will contain the substitution fields, used to substitute the runtime given arguments.
    /// </summary>
    public class TraceSourceEx : TraceSource, ITraceSource
    {
        /// <summary>
        /// Asks a consumer if a trace event is to be logged
        /// </summary>
        /// <param name="eventType">The type of event that is going to be logged</param>
        /// <param name="code">The code of the event that is going to be logged</param>
        /// <param name="formatter">Optional callback to format an events message.The result is cached for successive use</param>
        public delegate bool EventFilter(TraceEventType eventType, int code, Func<string> formatter);

        private readonly EventFilter _filter;
        private bool _customFilterSet;
        private string _customFilter;
        private bool? _logExceptionStacktrace;
        private Dictionary<string, string> _options;
        private TraceEventRange[] _ranges;
        private ITraceArgumentConvertor _convertor;
        private readonly Type _defaultArgumentConvertor;

        /// <summary>
        /// Constructor, with a default argument convertor type. 
        /// The default convertor must have a constructor taking a <see cref="TraceSourceEx"/>.
        /// It is optional.
        /// </summary>
        /// <param name="name">The name of the source</param>
        /// <param name="defaultLevel">Default level of the TraceSource</param>
        /// <param name="defaultArgumentConvertor">default convertor of argument types (optional).</param>
        public TraceSourceEx(string name, SourceLevels defaultLevel, Type defaultArgumentConvertor)
            : this(name, defaultLevel, defaultArgumentConvertor, null)
        {
        }  

        /// <summary>
        /// Constructor, with a default argument convertor type and optional event filter. 
        /// The default convertor must have a constructor taking a <see cref="TraceSourceEx"/>.
        /// Both parameters are optional.
        /// </summary>
        /// <param name="name">The name of the source</param>
        /// <param name="defaultLevel">Default level of the TraceSource</param>
        /// <param name="defaultArgumentConvertor">default convertor of argument types (optional).</param>
        /// <param name="filter">Event filter (optional).</param>
        public TraceSourceEx(string name, SourceLevels defaultLevel, Type defaultArgumentConvertor, EventFilter filter)
            : base(name, defaultLevel)
        {
            _defaultArgumentConvertor = defaultArgumentConvertor;
            _filter = filter;
        } 

        /// <summary>
        /// Constructor taking a convertor instance. There is no default convertor, and does therefore not require 
        /// a default constructor taking a <see cref="TraceSourceEx"/>.
        /// Both parameters are optional.
        /// </summary>
        /// <param name="name">The name of the source</param>
        /// <param name="defaultLevel">Default level of the TraceSource</param>
        /// <param name="convertor">convertor of argument types (optional).</param>
        /// <param name="filter">Event filter (optional).</param>
        public TraceSourceEx(string name, SourceLevels defaultLevel, ITraceArgumentConvertor convertor, EventFilter filter)
            : base(name, defaultLevel)
        {
            _convertor = convertor;
            _filter = filter;
        } 


        /// <summary>
        /// Constructor without convertor and filter.
        /// </summary>
        /// <param name="name">The name of the source</param>
        /// <param name="defaultLevel">Default level of the TraceSource</param>
        public TraceSourceEx(string name, SourceLevels defaultLevel)
            : this(name, defaultLevel, (ITraceArgumentConvertor)null, null)
        {
        }

        /// <summary>
        /// Create new TraceSourceEx.
        /// Apart from creating a new instance, this method also works
        /// as a factory method for the source.
        /// </summary>
        /// <param name="name">Name of source</param>
        /// <returns>A new TraceSourceEx</returns>
        public static TraceSourceEx Create(string name)
        {
            return Create(name, null, null);
        }

        /// <summary>
        /// Create new TraceSourceEx.
        /// Works as a factory method for the TraceSourceEx, but if two sources are needed one
        /// should create the other theirselves.
        /// If the name has no parent part the source is created with level Off.
        /// </summary>
        /// <param name="name">Name of the source</param>
        /// <param name="defaultConvertor">Name of argument convertor type (optional)</param>
        /// <returns>A new TraceSourceEx</returns>
        public static TraceSourceEx Create(string name, Type defaultConvertor)
        {
            return Create(name, defaultConvertor, null);
        }

        /// <summary>
        /// Create new TraceSourceEx.
        /// Works as a factory method for the TraceSourceEx, but if two sources are needed one
        /// should create the other theirselves.
        /// If the name has no parent part the source is created with level Off.
        /// </summary>
        /// <param name="name">Name of the source</param>
        /// <param name="defaultConvertor">Name of argument convertor type (optional)</param>
        /// <param name="filter">Name of event filter (optional)</param>
        /// <returns>A new TraceSourceEx</returns>
        public static TraceSourceEx Create(string name, Type defaultConvertor, EventFilter filter)
        {
            // An empty or top-level name has no parent, so Off is only the default. A configured
            // switch can still set another level.
            if (String.IsNullOrEmpty(name) || name.IndexOf('.') == -1)
                return new TraceSourceEx(name, SourceLevels.Off, defaultConvertor, filter);

            // Placeholder level passed to the base constructor. If the level is still this value
            // afterwards, no configuration set a switch for this name, and settings are taken from
            // the parent instead.
            const SourceLevels defaultLevel = (SourceLevels)0xAAAA;
            var me = new TraceSourceEx(name, defaultLevel, defaultConvertor, filter);

            if (me.Switch.Level != defaultLevel)
                return me;

            // Recurses on the name with its last dotted segment removed. For "A.B.C" this tries
            // "A.B", then "A". A name without a dot ends the chain at level Off. The parent gets
            // the same convertor type but no filter.
            var parent = Create(name.Substring(0, name.LastIndexOf('.')), defaultConvertor);

            // The parent's switch object is shared, not copied, so a later level change on the
            // parent also applies here.
            me.Switch = parent.Switch;
            // Cleared first so that only the parent's listeners remain.
            me.Listeners.Clear();
            me.Listeners.AddRange(parent.Listeners);

            return me;
        }

        /// <summary>
        /// Create source with a specified event code type, as <see cref="ITraceSource{T}"/>.
        /// </summary>
        /// <typeparam name="T">Event code enum used for all methods in the returned source</typeparam>
        /// <param name="name">Name of the source</param>
        /// <param name="defaultConvertor">Name of argument convertor type (optional)</param>
        /// <param name="filter">Name of event filter (optional)</param>
        /// <returns>A new strongly typed TraceSourceEx</returns>
        public static TraceSourceEx<T> Create<T>(string name, Type defaultConvertor = null, EventFilter filter = null) where T : struct
        {
            // Without an explicit convertor type, the typed source uses SquareTraceConvertor.
            return new TraceSourceEx<T>(Create(name, defaultConvertor ?? typeof(SquareTraceConvertor), filter));
        }

        /// <summary>
        /// Is TraceEventType.Information active
        /// </summary>
        public bool IsInformation
        {
            get { return Switch.ShouldTrace(TraceEventType.Information); }
        }

        /// <summary>
        /// Is TraceEventType.Verbose active
        /// </summary>
        public bool IsVerbose
        {
            get { return Switch.ShouldTrace(TraceEventType.Verbose); }
        }

        /// <summary>
        /// Will trace if level of TraceSource is not off
        /// </summary>
        public bool IsEnabled()
        {
            // Only tests for Off. Whether a particular event type is enabled is checked
            // separately.
            return Switch.Level != SourceLevels.Off;
        }

        /// <summary>
        /// Is TraceEventType.Start or TraceEventType.Stop active
        /// </summary>
        public bool IsActivity
        {
            get { return Switch.ShouldTrace(TraceEventType.Start) || Switch.ShouldTrace(TraceEventType.Stop); }
        }

        /// <summary>
        /// Not implemented
        /// </summary>
        public IDisposable BeginScope<TState>(TState state)
        {
            return null;
        }

        /// <summary>
        /// Tests if a given level is active on the current and parent sources
        /// </summary>
        /// <param name="tv">TraceEventType to be tested</param>
        /// <returns>True if logging is active for given type</returns>
        public bool IsEnabled(TraceEventType tv)
        {
            return Switch.ShouldTrace(tv);
        }

        /// <summary>
        /// Log event, method is used to format exceptions.
        /// </summary>
        /// <typeparam name="TState">Type of event</typeparam>
        /// <param name="logLevel">The type of the event. This creates enqunce in Trace categories</param>
        /// <param name="eventId">The event id. No range is enforced and can therefore be any number</param>
        /// <param name="state">The state of the event. This is the object that will trigger ToString for substitution</param>
        /// <param name="exception">Trace exception to string before trace. Can also be substituted into the ToString</param>
        /// <param name="formatter">Alternative method to format the event</param>
        public void Log<TState>(TraceEventType logLevel, int eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            // Checks run in order of cost: switch level, then the optional filter, then the
            // configured event ranges.
            if (Switch.ShouldTrace(logLevel))
            {
                string log = null;
                // The formatter is passed lazily and stores its result in log. If the filter calls
                // it, the text is reused below rather than formatted twice. If the filter never
                // calls it, formatting happens only once all checks pass.
                if (_filter == null || _filter(logLevel, eventId, () => log = formatter?.Invoke(state, exception)))
                {
                    if (IsEventLogged(eventId))
                    {
                        if (log == null) log = formatter?.Invoke(state, exception);

                        // A formatter that is null or returns null leaves the event untraced.
                        if (log != null)
                            TraceEvent(logLevel, eventId, log);
                    }
                }
            }
        }

        /// <summary>
        /// Traceing only in debug build.
        /// </summary>
        /// <param name="text">Debug text</param>
        [Conditional("DEBUG")]
        public void TraceDebug(string text)
        {
            // Exceptions are swallowed so that tracing never fails the caller. The same applies to
            // the other text methods and to traceCore.
            try
            {
                // Plain text events always use event id 0, so the configured ranges must include 0
                // for them to appear.
                if (_filter == null || _filter(TraceEventType.Verbose, 0, () => text))
                {
                    if (IsEventLogged(0))
                        TraceEvent(TraceEventType.Verbose, 0, text);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Tracing verbose
        /// </summary>
        /// <param name="text">Verbose text</param>
        [Conditional("TRACE")]
        public void TraceVerbose(string text)
        {
            try
            {
                if (_filter == null || _filter(TraceEventType.Verbose, 0, () => text))
                {
                    if (IsEventLogged(0))
                        TraceEvent(TraceEventType.Verbose, 0, text);
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Tracing verbose, formatted with String.Format.
        /// </summary>
        [Conditional("TRACE")]
        public void TraceVerbose(string format, params object[] args)
        {
            TraceVerbose(args == null || args.Length == 0 ? format : string.Format(CultureInfo.InvariantCulture, format, args));
        }

        /// <summary>
        /// Tracing informal message
        /// </summary>
        /// <param name="text">Information text</param>
        [Conditional("TRACE")]
        public void TraceInformation(string text)
        {
            try
            {
                if (_filter == null || _filter(TraceEventType.Information, 0, () => text))
                {
                    if (IsEventLogged(0))
                        base.TraceInformation(text);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Trace a structured event.
        /// </summary>
        /// <typeparam name="EventCode">Type of structured trace event</typeparam>
        /// <param name="code">Value of structured trace event</param>
        /// <param name="arguments">Delegate returning array of trace event arguments</param>
        [Conditional("TRACE")]
        public void Trace<EventCode>(EventCode code, Func<object[]> arguments) where EventCode : struct
        {
            traceCore(default(TraceEventType?), code, arguments);
        }

        /// <summary>
        /// Trace a structured event.
        /// </summary>
        /// <typeparam name="EventCode">Type of structured trace event</typeparam>
        /// <param name="etOverride">TraceEventType overriding code based value</param>
        /// <param name="code">Value of structured trace event</param>
        /// <param name="arguments">Delegate returning array of trace event arguments</param>
        [Conditional("TRACE")]
        public void Trace<EventCode>(TraceEventType etOverride, EventCode code, Func<object[]> arguments) where EventCode : struct
        {
            traceCore(etOverride, code, arguments);
        }

        /// <summary>
        /// Trace a structured event.
        /// </summary>
        /// <typeparam name="EventCode">Type of structured trace event</typeparam>
        /// <param name="code">Value of structured trace event</param>
        /// <param name="arguments">Array of trace event arguments</param>
        [Conditional("TRACE")]
        public void Trace<EventCode>(EventCode code, params object[] arguments) where EventCode : struct
        {
            traceCore(default(TraceEventType?), code, () => arguments);
        }

        /// <summary>
        /// Trace a structured event.
        /// </summary>
        /// <typeparam name="EventCode">Type of structured trace event</typeparam>
        /// <param name="etOverride">TraceEventType overriding code based value</param>
        /// <param name="code">Value of structured trace event</param>
        /// <param name="arguments">Array of trace event arguments</param>
        [Conditional("TRACE")]
        public void Trace<EventCode>(TraceEventType etOverride, EventCode code, params object[] arguments) where EventCode : struct
        {
            traceCore(etOverride, code, () => arguments);
        }

        private void traceCore<EventCode>(TraceEventType? etOverride, EventCode code, Func<object[]> arguments) where EventCode : struct
        {
            // With an override, only that type is checked. Without one, only Off is rejected here,
            // because the attribute's own event type is known only after the lookup below.
            if (!(etOverride != null ? IsEnabled(etOverride.Value) : IsEnabled()))
                return;
            try
            {
                var attribute = TraceEventFormatAttribute.GetFormat(code);

                if (etOverride == null)
                {
                    if (!Switch.ShouldTrace(attribute.EventType))
                        return;

                    etOverride = attribute.EventType;
                }

                // The output array always has ArgumentCount slots. Extra arguments are dropped and
                // missing ones stay null. With ArgumentCount 3, five arguments keep the first
                // three, and one argument leaves two nulls that string.Format renders as empty
                // text.
                var newarguments = new object[attribute.ArgumentCount];
                // The argument delegate runs only after the level checks, so costly arguments are
                // never built for disabled events. A null delegate or null result becomes an empty
                // array.
                var org = arguments?.Invoke() ?? s_empty;
                var argumentCount = Math.Min(newarguments.Length, org.Length);
                var convertor = getConvertor();
                // An enum value outside the int range makes Convert.ToInt32 throw, and the catch
                // below turns that into no trace.
                var eventNumber = Convert.ToInt32(code);
                string fmt;
                for (var i = 0; i < argumentCount; i++)
                {
                    object arg = org[i];
                    // Without a convertor, only exceptions are rewritten, honouring the stackTrace
                    // option; other arguments pass through unchanged. With a convertor, every
                    // argument goes through it.
                    newarguments[i] = convertor == null
                        ? (arg is Exception ? SquareTraceConvertor.FormatException(arg as Exception, LogExceptionStacktrace) : arg)
                        : convertor.Convert(attribute, arg);
                }

                fmt = null;
                if (_filter == null || _filter(etOverride.Value, eventNumber, () => fmt = string.Format(attribute.FormatString, newarguments)))
                {
                    if (fmt == null)
                        fmt = string.Format(attribute.FormatString, newarguments);

                    if (fmt != null)
                    {
                        // Registration happens before TraceEvent runs, so it is already in place
                        // while listeners handle the event.
                        TraceEventFormatAttribute.RegisterAssociatedAttribute(fmt, attribute);
                        TraceEvent(etOverride.Value, eventNumber, fmt);
                    }
                }
            }
            catch
            {
            }
        }

        private static readonly object[] s_empty = new object[] { };

        /// <summary>
        /// Supported configuration attributes of the source
        /// </summary>
        /// <returns></returns>
        protected override string[] GetSupportedAttributes()
        {
            // TraceSource accepts only the configuration attributes listed here; any other
            // attribute on the source element is a configuration error.
            return new[] { "customFilter", "options", "events" };
        }

        /// <summary>
        /// Equivalent to IsEventLogged(0)
        /// </summary>
        public bool IsTraceEnabled
        {
            get { return IsEventLogged(0); }
        }

        /// <summary>
        /// See <see cref="IsEventLogged(Int32)" />.
        /// </summary>
        public bool IsEventLogged(ValueType eventNo)
        {
            // The cast unboxes. The boxed value must be an int or an enum backed by int; any other
            // type throws InvalidCastException.
            return IsEventLogged((int)eventNo);
        }

        /// <summary>
        /// Checks if a particular event will be logged.
        /// </summary>
        /// <param name="eventNo">Event number to check</param>
        /// <returns>True if the event will be logged</returns>
        public bool IsEventLogged(int eventNo)
        {
            // Parsed once and cached, so later changes to Attributes are ignored. The key is
            // matched case-insensitively. The loop does not break, so the last "events" entry
            // wins. With no entry, the ranges come from Parse(null).
            if (_ranges == null)
            {
                TraceEventRange[] array = null;
                foreach (DictionaryEntry kp in Attributes)
                {
                    if (kp.Key.ToString().ToLower() == "events" && kp.Value != null)
                        array = TraceEventRange.Parse(kp.Value.ToString());
                }
                _ranges = array ?? TraceEventRange.Parse(null);
            }
            return TraceEventRange.IsInRange(_ranges, eventNo);
        }

        /// <summary>
        /// Retrieves an option from the source configuration or an empty string.
        /// Controlled by a namevalue like options="stackTrace=True".
        /// </summary>
        /// <param name="optionName">Name of the option</param>
        /// <returns>Option value</returns>
        public string GetOption(string optionName)
        {
            return GetOption(optionName, null);
        }

        /// <summary>
        /// Retrieves an option from the source configuration or defaultValue.
        /// Controlled by a namevalue like options="stackTrace=True".
        /// </summary>
        /// <param name="optionName">Name of the option</param>
        /// <param name="defaultValue">Default value to return</param>
        /// <returns>Option value</returns>
        public string GetOption(string optionName, string defaultValue)
        {
            string value;

            // Parsed once on first use. For options="a=1;b:2;c" this gives a→"1", b→"2" and c→"1".
            // A name without a value counts as "1". Only the text up to the next '=' or ':' is
            // kept as the value. Later duplicates overwrite earlier ones, and names are
            // case-insensitive.
            if (_options == null)
            {
                var dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (DictionaryEntry d in Attributes)
                {
                    if (d.Key.ToString().ToLower() == "options")
                    {
                        foreach (
                            var kvp in
                                d.Value.ToString()
                                    .Split(';'))
                        {
                            var pair = kvp.Split('=', ':');
                            dic[pair[0].Trim()] = pair.Length == 1 ? "1" : pair[1].Trim();
                        }
                        // Only the first "options" attribute is read.
                        break;
                    }
                }
                _options = dic;
            }

            if (_options.TryGetValue(optionName, out value))
                return value;

            return defaultValue;
        }

        /// <summary>
        /// Definition of how to do custom trace filtering
        /// </summary>
        public string CustomFilter
        {
            get
            {
                // The configuration is read only once. A value assigned through the setter also
                // stops that lookup, so configuration never overrides it. Without a "customFilter"
                // attribute the result is null.
                if (!_customFilterSet)
                {
                    foreach (DictionaryEntry d in Attributes)
                    {
                        if (d.Key.ToString().ToLower() == "customfilter")
                        {
                            _customFilter = d.Value.ToString();
                            break;
                        }
                    }
                    _customFilterSet = true;
                }
                return _customFilter;
            }
            set
            {
                _customFilter = value;
                _customFilterSet = true;
            }
        }

        /// <summary>
        /// Gets or sets whether or not to log stacktrace.
        /// </summary>
        public bool LogExceptionStacktrace
        {
            get
            {
                if (_logExceptionStacktrace == null)
                {
                    // A missing option counts as "true". An unrecognised value such as "yes" falls
                    // back to the Verbose level. The result is cached, so later level changes do
                    // not alter it.
                    switch (GetOption("stackTrace", "true").ToLowerInvariant())
                    {
                        case "true":
                        case "1":
                            _logExceptionStacktrace = true;
                            break;

                        case "false":
                        case "0":
                            _logExceptionStacktrace = false;
                            break;

                        default:
                            _logExceptionStacktrace = IsVerbose;
                            break;
                    }
                }
                return _logExceptionStacktrace.Value;
            }
            set
            {
                _logExceptionStacktrace = value;
            }
        }

        /// <summary>
        /// Traces a message / value for a predefined code without looking up a resource string.
        /// </summary>
        /// <typeparam name="EventCode"></typeparam>
        /// <param name="code">The code.</param>
        /// <param name="message">The message.</param>
        public void TraceLine<EventCode>(EventCode code, string message) where EventCode : struct
        {
            var attribute = TraceEventFormatAttribute.GetFormat(code);
            // Bypasses the filter, the event ranges and the convertor. Only the switch check
            // inside TraceEvent applies.
            TraceEvent(attribute.EventType, Convert.ToInt32(code), message);
        }

        /// <summary>
        /// Formats a trace code.
        /// </summary>
        /// <typeparam name="EventCode">Type of trace event code</typeparam>
        /// <param name="code">Trace event code</param>
        /// <param name="arguments">Trace event arguments</param>
        /// <returns>Formatted string or null if the format code is faulty</returns>
        public string Format<EventCode>(EventCode code, params object[] arguments) where EventCode : struct
        {
            string format = null;

            try
            {
                var attribute = TraceEventFormatAttribute.GetFormat(code);

                // Pads to ArgumentCount plus five empty strings. With ArgumentCount 2 and one
                // argument this gives [a, "", "", "", "", "", ""], so indexes up to 6 format as
                // empty text instead of throwing.
                if (arguments.Length < attribute.ArgumentCount)
                {
                    var src = new object[attribute.ArgumentCount + 5];
                    Array.Copy(arguments, src, arguments.Length);

                    for (int i = arguments.Length; i < src.Length; i++)
                        src[i] = String.Empty;

                    arguments = src;
                }

                format = attribute.FormatString;
                var convertor = getConvertor();
                if (convertor != null)
                {
                    var conv = new object[arguments.Length];
                    for (var i = 0; i < conv.Length; i++)
                        conv[i] = convertor.Convert(attribute, arguments[i]);

                    arguments = conv;
                }

                // With no arguments the template is returned without String.Format, so escaped
                // braces such as "{{" stay doubled.
                if (arguments.Length == 0)
                    return format;

                return String.Format(format, arguments);
            }
            catch (ArgumentException)
            {
                return format;
            }
            catch (FormatException)
            {
                return format;
            }
        }

        private ITraceArgumentConvertor getConvertor()
        {
            // Created on first use through the constructor that takes this source, then reused.
            // The type must have such a constructor, otherwise Activator throws.
            if (_convertor == null && _defaultArgumentConvertor != null)
                _convertor =
                    (ITraceArgumentConvertor)Activator.CreateInstance(_defaultArgumentConvertor, this);
            return _convertor;
        }

        string ITraceSource.Name => Name;
    }

    /// <summary>
    /// A TraceSourceEx wrapper which allows for strongly typed trace values on the enum type T, 
    /// and reduces the interface to just the these overloads.
    /// The basic TraceSourceEx is kept intact.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class TraceSourceEx<T> : ITraceSource<T>, ITraceSource where T : struct
    {
        /// <summary>
        /// Asserts that the format strings of the enumerator type is valid.
        /// </summary>
        public static void AssertEventFormat()
        {
            foreach (T val in Enum.GetValues(typeof(T)))
            {
                var attr = TraceEventFormatAttribute.GetFormat(val);
                var name = Enum.GetName(typeof(T), val);

                // Scans back to the first non-digit. If the name ends in digits, such as
                // "Started42", that suffix must parse as an int, otherwise OverflowException
                // signals a bad name. Names without trailing digits pass.
                for (int i = name.Length - 1; i >= 0; i--)
                {
                    if (!Char.IsDigit(name[i]))
                    {
                        if (i == name.Length - 1)
                            break;

                        int.Parse(name.Substring(i + 1), CultureInfo.InvariantCulture);
                        break;
                    }
                }

                foreach (Match m in Regex.Matches(attr.FormatString, @"(?=\{)\{(?<num>\d+).*?\}"))
                {
                }
            }
        }

        private readonly TraceSourceEx _source;

        /// <summary>
        /// Initializes a new TraceEx using an existing TraceSourceEx as input.
        /// </summary>
        /// <param name="source">Existing base TraceSourceEx</param>
        public TraceSourceEx(TraceSourceEx source)
        {
            // A null base source is rejected here, so every member can use _source without a
            // check.
            _source = source ?? throw new ArgumentNullException(nameof(source));
        }

        #region ITraceSource<T> Members

        public TraceSourceEx BaseSource
        {
            get { return _source; }
        }

        public Type EventType
        {
            get { return typeof(T); }
        }

        /// <summary>
        /// Checks whether a specific event code is registered for logging
        /// </summary>
        /// <param name="code">Event code to check</param>
        /// <returns>True if the code will be logged</returns>
        public bool IsEnabled(T code)
        {
            // T is boxed and resolves to the ValueType overload, so T must be backed by int.
            return _source.IsEventLogged(code);
        }

        /// <summary>
        /// Traces a strong typed event with a delegate for argument formatting.
        /// </summary>
        /// <param name="code">Value of event code</param>
        /// <param name="arguments">Values of arguments referrenced in format string</param>
        public void Trace(T code, Func<object[]> arguments)
        {
            _source.Trace(code, arguments);
        }

        /// <summary>
        /// Traces a strong typed event.
        /// </summary>
        /// <param name="code">Value of event code</param>
        /// <param name="arguments">Values of arguments referrenced in format string</param>
        public void Trace(T code, params object[] arguments)
        {
            _source.Trace(code, arguments);
        }

        /// <summary>
        /// Traces a strong typed event with a delegate for argument formatting and an overriden EventType.
        /// </summary>
        /// <param name="code">Value of event code</param>
        /// <param name="arguments">Values of arguments referrenced in format string</param>
        public void Trace(TraceEventType etOverride, T code, Func<object[]> arguments)
        {
            _source.Trace(etOverride, code, arguments);
        }

        /// <summary>
        /// Traces a strong typed event with an overriden EventType.
        /// </summary>
        /// <param name="code">Value of event code</param>
        /// <param name="arguments">Values of arguments referrenced in format string</param>
        public void Trace(TraceEventType etOverride, T code, params object[] arguments)
        {
            _source.Trace(etOverride, code, arguments);
        }
        #endregion

        #region ITraceSource Members

        public string Name
        {
            get { return _source.Name; }
        }

        public SourceSwitch Switch
        {
            get { return _source.Switch; }
        }

        public TraceListenerCollection Listeners
        {
            get { return _source.Listeners; }
        }

        #endregion

        #region ILogger Members

        public IDisposable BeginScope<TState>(TState state)
        {
            return ((ITraceSource)_source).BeginScope(state);
        }

        public bool IsEnabled(TraceEventType logLevel)
        {
            return ((ITraceSource)_source).IsEnabled(logLevel);
        }

        public void Log<TState>(TraceEventType logLevel, int eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            ((ITraceSource)_source).Log(logLevel, eventId, state, exception, formatter);
        }

        #endregion
    }
}
