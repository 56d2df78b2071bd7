/*
 * Turns trace arguments into log-safe values. Null becomes empty, exceptions become a message
 * chain or their full text, dates become round-trip ISO strings, primitives pass through
 * unchanged, and other objects use ToString. In http URLs the password is masked, and strings are
 * truncated and have brackets, tabs and NULs replaced. The instance Convert methods pick a length
 * limit, evaluate the verbosity delegate on each call, and delegate to the static Convert. A
 * "pattern" attribute on the ExceptionStackTrace switch can override verbosity for matching
 * exception types.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Obrabex.Common.Diagnostics.Demystifier;

namespace Obrabex.Common.Diagnostics
{
    public class SquareTraceConvertor : ITraceArgumentConvertor
    {
        /// <summary>
        /// Evaluated on every conversion, so a change to a TraceSource's level takes effect without
        /// building a new convertor.
        /// </summary>
        private readonly Func<bool> _verbose;
        private readonly int _lengthLimit;

        [Xamarin.Preserve]
        public SquareTraceConvertor(int lengthLimit, bool verbose)
        {
            _verbose = () => verbose;
            _lengthLimit = lengthLimit;
        }

        public SquareTraceConvertor(int lengthLimit, Func<bool> verbose)
        {
            // This overload rejects a null delegate; the bool overloads wrap a constant instead.
            _verbose = verbose ?? throw new ArgumentNullException("verbose");
            _lengthLimit = lengthLimit;
        }

        [Xamarin.Preserve]
        public SquareTraceConvertor(Func<bool> verbose) : this(lengthLimit: s_defaultLengthLimit, verbose: verbose)
        {
        }

        [Xamarin.Preserve]
        public SquareTraceConvertor(bool verbose) : this(lengthLimit: s_defaultLengthLimit, verbose: verbose)
        {
        }

        [Xamarin.Preserve]
        public SquareTraceConvertor() : this(lengthLimit: s_defaultLengthLimit, verbose: false)
        {
        }

        /// <summary>
        /// Verbose is true only when the switch level contains every Verbose bit, and false when ts
        /// is null. The level is read again on each call.
        /// </summary>
        [Xamarin.Preserve]
        public SquareTraceConvertor(TraceSource ts) : this(lengthLimit: s_defaultLengthLimit, verbose: () => ts != null && (ts.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose) { }

        /// <summary>
        /// Joins the messages down the InnerException chain with " =&gt; ", skipping a message
        /// equal to the one before it. For example, "A" over "A" over "B" gives "A =&gt; B". Once
        /// the text passes 8000 characters while inner exceptions remain, it appends "..." and
        /// stops.
        /// </summary>
        public static string GetExceptionMessage(Exception e)
        {
            if (e == null)
                return null;
            StringBuilder sb = new StringBuilder();
            String prev = null;
            while (e != null)
            {
                if (prev == null || prev != e.Message)
                {
                    if (sb.Length > 0)
                        sb.Append(" => ");
                    sb.Append(e.Message);
                }
                prev = e.Message;
                e = e.InnerException;
                if (e != null)
                {
                    if (sb.Length > 8000)
                    {
                        sb.Append("...");
                        break;
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each argument is converted with no length limit and with verbose off, then formatted in
        /// invariant culture.
        /// </summary>
        public static string Format(string format, params object[] arguments)
        {
            object[] converted = new object[arguments.Length];
            for (int i = 0; i < arguments.Length; i++)
                converted[i] = Convert(arguments[i], -1, false);
            return string.Format(CultureInfo.InvariantCulture, format, converted);
        }

        private static MySwitch s_briefExceptions = new MySwitch();

        /// <summary>
        /// A TargetInvocationException is unwrapped once. An AggregateException that has exactly
        /// one inner exception is replaced by that inner exception, and the result is prefixed with
        /// "AggregateException/".
        /// </summary>
        static public string FormatException(Exception exception, bool verbose)
        {
            if (exception == null)
                return "<no error>";
            if (exception.InnerException != null && exception is TargetInvocationException)
                exception = exception.InnerException;
            string prepend = null;
            AggregateException ae = exception as AggregateException;
            if (ae != null)
            {
                exception = ae.Flatten();
                if (ae.InnerExceptions.Count == 1)
                {
                    prepend = "AggregateException/";
                    exception = ae.InnerExceptions[0];
                }
            }
            // If the exception type's full name matches the pattern (case-insensitive), verbosity
            // comes from the switch's Enabled value. A regex error leaves the passed verbosity
            // unchanged.
            if (s_briefExceptions.Attributes["pattern"] != null)
            {
                try
                {
                    if (Regex.IsMatch(exception.GetType().FullName, s_briefExceptions.Attributes["pattern"], RegexOptions.IgnoreCase))
                        verbose = s_briefExceptions.Enabled;
                }
                catch { }
            }
            exception = exception.Demystify();
            string prefix;
            // Verbose mode uses the exception's ToString; otherwise the result is the joined
            // message chain.
            string msg = verbose ? exception.ToString() : GetExceptionMessage(exception);
            msg = msg.TrimEnd().Replace('\u00a0', ' '); // for non breaking whitespaces, which look like available for break, but are not and result in displaying of some special symbols in Kibana
            // Output is capped at 16384 characters plus "...".
            if (msg.Length > 16384)
                msg = msg.Substring(0, 16384) + "...";
            // Text that already begins with "TypeName:" (as ToString output does) is returned as
            // is. Otherwise the result is "Name : msg"; for example, a non-verbose
            // InvalidOperationException("bad") gives "InvalidOperationException : bad".
            if (msg.StartsWith(exception.GetType().FullName + ":", StringComparison.OrdinalIgnoreCase) || msg.StartsWith(exception.GetType().Name + ":", StringComparison.OrdinalIgnoreCase))
                return prepend + msg;
            prefix = prepend + exception.GetType().Name;
            return string.Format("{0} : {1}", prefix, msg);
        }

        protected virtual string InternalFormatException(Exception exception, bool verbose) => FormatException(exception, verbose);

        /// <summary>
        /// Uses the attribute's LengthLimit when it is positive, and otherwise the instance limit
        /// (550 by default).
        /// </summary>
        public virtual object Convert(TraceEventFormatAttribute te, object argValue)
        {
            int lengthLimit = te.LengthLimit > 0 ? te.LengthLimit : _lengthLimit;
            return this.Convert(argValue, lengthLimit);
        }

        public object Convert(TraceEventFormatAttribute te, object argValue, int lengthLimit)
        {
            return this.Convert(argValue, lengthLimit);
        }

        /// <summary>
        /// Exceptions go through the virtual InternalFormatException, and their limit is set to -1
        /// so the 550-character limit does not cut them. Only the 16384 cap applies. The static
        /// Convert then receives a string.
        /// </summary>
        public object Convert(object argValue, int lengthLimit)
        {
            if (argValue == null)
                return string.Empty;
            else if (argValue is Exception)
            {
                argValue = InternalFormatException(argValue as Exception, _verbose());
                lengthLimit = -1;
            }
            return Convert(argValue, lengthLimit, _verbose());
        }

        /// <summary>
        /// Dates are turned into "o" strings and then escaped. Primitives return unchanged, without
        /// escaping. Other value types, such as decimal or Guid, are neither converted by ToString
        /// nor escaped.
        /// </summary>
        static public object Convert(object argValue, int lengthLimit, bool verbose)
        {
            if (argValue == null)
                return string.Empty;
            else if (argValue is Exception)
            {
                argValue = FormatException(argValue as Exception, verbose);
                lengthLimit = -1;
            }
            else if (argValue is DateTime)
                argValue = ((DateTime)argValue).ToString("o");
            else if (argValue is DateTimeOffset)
                argValue = ((DateTimeOffset)argValue).ToString("o");
            else if (argValue.GetType().IsPrimitive)
                return argValue;

            if (!(argValue is string) && argValue.GetType().IsClass)
            {
                try
                {
                    argValue = argValue.ToString();
                }
                catch
                {
                    // If ToString throws, the value becomes "<???>".
                    argValue = "<???>";
                }
            }
            var argString = argValue as string;
            if (argString != null && argString.StartsWith("http", StringComparison.OrdinalIgnoreCase) && Uri.TryCreate(argString, UriKind.Absolute, out Uri uri) && !string.IsNullOrWhiteSpace(uri.UserInfo))
            {
                try
                {
                    UriBuilder usb = new UriBuilder(uri);
                    if (!string.IsNullOrEmpty(usb.Password))
                    {
                        usb.Password = "...";
                        argValue = usb.Uri.AbsoluteUri;
                    }
                }
                catch
                {
                }
            }
            if (argValue is string)
                argValue = Escape((string)argValue, lengthLimit);
            return argValue;
        }

        const int s_defaultLengthLimit = 550;
        static readonly char[] s_escapedChars = { '\0', '[', ']', '\t' };

        public static string Escape(string s) => Escape(s, -1);

        /// <summary>
        /// Truncation happens only when the limit is over 3, and it keeps limit-3 characters plus
        /// "...". For example, a 15-character string with limit 10 becomes 7 characters plus "...".
        /// The replacements are one character for one, so the length does not change: '[' and ']'
        /// become fullwidth brackets, a tab becomes a space, and NUL becomes '?'.
        /// </summary>
        public static string Escape(string s, int lengthLimit)
        {
            if (s == null)
                return s;

            if (lengthLimit > 3 && s.Length > lengthLimit)
                s = s.Substring(0, lengthLimit - 3) + "...";

            if (s.IndexOfAny(s_escapedChars) != -1)
            {
                var ss = new StringBuilder(s);
                int i = -1;
                while ((i = s.IndexOfAny(s_escapedChars, i + 1)) != -1)
                {
                    switch (s[i])
                    {
                        case '[':
                            ss[i] = '［';
                            break;
                        case ']':
                            ss[i] = '］';
                            break;
                        case '\t':
                            ss[i] = ' ';
                            break;
                        default:
                            ss[i] = '?';
                            break;
                    }
                    if (i == ss.Length - 1)
                        break;
                }
                s = ss.ToString();
            }

            return s;
        }

        /// <summary>
        /// Boolean switch named "ExceptionStackTrace"; declaring "pattern" as a supported attribute
        /// lets configuration set it.
        /// </summary>
        class MySwitch : BooleanSwitch
        {
            public MySwitch() : base("ExceptionStackTrace", "List of exceptions with verbosity override")
            {

            }

            protected override string[] GetSupportedAttributes()
            {
                return new string[] { "pattern" };
            }
        }
    }
}
