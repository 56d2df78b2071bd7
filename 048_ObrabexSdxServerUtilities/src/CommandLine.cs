using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Obrabex.Sdx.Server.Utilities
{
    /// <summary>
    /// Wraps a queue of argument strings that callers consume front to back; every Read, Switch,
    /// Flag and Positional call dequeues what it matches, so the order of the calls decides how
    /// arguments are taken.
    /// </summary>
    public class CommandLine
    {
        /// <summary>
        /// Any of these characters makes QuoteArg wrap the argument in double quotes, so that
        /// SplitArgs reads it back as one argument.
        /// </summary>
        static readonly char[] s_charsToEscape = " \t\r\n\"><|&()[]{}^=;!'+,`~%".ToCharArray();
        readonly Queue<string> _cmdLine;
        /// <summary>
        /// Decimal parsing accepts surrounding blanks, a sign, parentheses for a negative value and
        /// thousands separators, so "(1,000)" reads as -1000; an exponent is not accepted, so "1e3"
        /// fails here.
        /// </summary>
        static readonly NumberStyles s_style = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowParentheses | NumberStyles.AllowThousands;

        public string[] SwitchPrefix {
            get; set;
        }

        public char[] ValueSeparator {
            get; set;
        }

        public bool AllowSwitchWithValues {
            get; set;
        }

        public StringComparison Comparison {
            get; set;
        }

        public string InvalidArgumentText {
            get; set;
        }

        public string MissingArgumentText {
            get; set;
        }

        /// <summary>
        /// Returns whether parsing may go on; the default always throws, so a handler that returns
        /// false makes the readers return null, false or zero instead.
        /// </summary>
        public Func<string, bool> OnError {
            get; set;
        }

        /// <summary>
        /// A null string gives a null array, which the queue constructor does not accept.
        /// </summary>
        public CommandLine(string cmdLine)
            : this(SplitArgs(cmdLine))
        {
        }

        public CommandLine(IEnumerable<string> cmdLine)
        {
            // The sequence is copied into a queue, so the caller's collection is never changed by
            // reads.
            _cmdLine = new Queue<string>(cmdLine);
            AllowSwitchWithValues = true;
            SwitchPrefix = new[] { "-", "/" };
            ValueSeparator = new[] { ':', '=' };
            Comparison = StringComparison.OrdinalIgnoreCase;
            InvalidArgumentText = "Invalid or unexpected argument: ";
            MissingArgumentText = "Insufficient number of arguments";
            // Any error text is turned into an ArgumentException unless a different handler is
            // set.
            OnError = (message =>
            {
                throw new ArgumentException(message ?? "Invalid arguments");
            });
        }

        public bool IsHelp()
        {
            // Works on a copy of the queue so that looking for a help switch does not consume any
            // arguments.
            var tmp = new CommandLine(this._cmdLine) { Comparison = this.Comparison };
            var v = false;
            while (!tmp.IsEmpty)
            {
                // Stops early on "-?" or "/?"; matching works on the front entry only, so the
                // leading entries are dropped one by one.
                if (tmp.Flag("?", ref v))
                {
                    return true;
                }

                // A help switch after the first other switch is not found, since the scan stops at
                // any switch that is not "?".
                if (tmp.IsSwitch())
                {
                    break;
                }

                tmp.Dequeue();
            }

            return false;
        }

        public bool Switch(string name)
        {
            string value;
            return sw(name, false, out value);
        }

        /// <summary>
        /// forEach must consume at least one argument each time it is called; a call that returns
        /// false or consumes nothing reports the front argument as invalid.
        /// </summary>
        public bool Parse(Func<CommandLine, bool> forEach, Func<bool> exit = null)
        {
            while (Count > 0)
            {
                var c = Count;
                if (!forEach(this) || Count == c)
                {
                    return OnError(InvalidArgumentText + Next);
                }

                // exit is checked after each step and once more when the queue is empty, so it can
                // end parsing with arguments still left.
                if (exit != null && exit())
                {
                    return true;
                }
            }

            if (exit != null && exit())
            {
                return true;
            }

            // The final check also covers the case where no arguments were given.
            return IsEmpty || OnError(InvalidArgumentText + Next);
        }

        public static string QuoteArg(string arg)
        {
            arg = arg ?? string.Empty;
            // Empty strings are quoted so they survive a round trip; embedded quotes get a
            // backslash, for example a"b becomes "a\"b". SplitArgs does not read backslash
            // escapes, so such values do not split back unchanged.
            return arg.Length == 0 || arg.IndexOfAny(s_charsToEscape) != -1 ? "\"" + arg.Replace("\"", "\\\"") + "\"" : arg;
        }

        public static string QuoteArgs(string[] args)
        {
            var sb = new StringBuilder();
            if (args != null)
            {
                foreach (var arg in args)
                {
                    // Don't add space if this will be the first element
                    if (sb.Length != 0)
                    {
                        sb.Append(" ");
                    }

                    // Add escaped string
                    sb.Append(QuoteArg(arg));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Splits on whitespace; a double-quoted part keeps its spaces and joins with text next to
        /// it, so ab"c d"e gives one argument abc de. An unclosed quote runs to the end of the
        /// text.
        /// </summary>
        public static string[] SplitArgs(string commandLine)
        {
            // Don't preprocess null (i.e. the user didn't supply an entry point)
            if (commandLine == null)
            {
                return null;
            }

            var inQuotes = false;
            var args = new List<string>();
            var sb = new StringBuilder();
            using (var strReader = new StringReader(commandLine))
            {
                int rc;
                do
                {
                    rc = strReader.Read();
                    if (rc == '"')
                    {
                        // Marks the current word as quoted so that "" gives an empty argument
                        // instead of being dropped.
                        inQuotes = true;
                        while (strReader.Peek() != -1)
                        {
                            var nextChar = (char)strReader.Read();

                            // Consume ending quote (but stop if EOF)
                            if (nextChar == '"')
                            {
                                break;
                            }

                            // Add escaped chars without escape
                                sb.Append(nextChar);
                        }
                    }
                    else if (rc == -1 || char.IsWhiteSpace((char)rc))
                    {
                        // Complete argument if we hit EOF or whitespace
                        if (sb.Length > 0 || inQuotes)
                        {
                            args.Add(sb.ToString());
                        }

                        // Clean up for next word
                        sb.Length = 0;
                        inQuotes = false;
                    }
                    else
                    {
                        // Backslashes are kept as plain characters; only the double quote has a
                        // special meaning.
                        sb.Append((char)rc);
                    }
                }
                while (rc != -1);
            }

            // Blank input gives an empty array, not null.
            return args.ToArray();
        }

        public int Count {
            get {
                return _cmdLine.Count;
            }
        }

        public string Next {
            get {
                return !IsEmpty ? _cmdLine.Peek() : null;
            }
        }

        public string Dequeue()
        {
            return _cmdLine.Dequeue();
        }

        /// <summary>
        /// Puts the given argument back at the front, to be read again; the queue is rebuilt
        /// because Queue cannot add at the front.
        /// </summary>
        public void Undo(string command)
        {
            var old = _cmdLine.ToArray();
            _cmdLine.Clear();
            _cmdLine.Enqueue(command);
            foreach (var q in old)
            {
                _cmdLine.Enqueue(q);
            }
        }

        public bool IsEmpty {
            get {
                return _cmdLine.Count == 0;
            }
        }

        /// <summary>
        /// When the queue is empty, the error handler is called and null is returned; when a value
        /// fails validation and the handler returns true, the value is still returned.
        /// </summary>
        public string Read(Predicate<string> validate = null)
        {
            if (IsEmpty)
            {
                OnError(MissingArgumentText);
                return null;
            }

            var v = _cmdLine.Dequeue();
            if (validate != null && !validate(v) && !OnError(InvalidArgumentText + v))
            {
                return null;
            }

            return v;
        }

        /// <summary>
        /// Same validation as Read, but for a value already taken from a "-name:value" switch.
        /// </summary>
        public string ParseString(string t, Predicate<string> validate = null)
        {
            if (validate != null && !validate(t) && !OnError(InvalidArgumentText + t))
            {
                return null;
            }

            return t;
        }

        public bool ReadBool(Predicate<bool> validate = null)
        {
            if (IsEmpty)
            {
                OnError(MissingArgumentText);
                return false;
            }

            var v = _cmdLine.Dequeue();
            return ParseBool(v, validate);
        }

        public bool ParseBool(string t, Predicate<bool> validate = null)
        {
            bool v;
            if (!bool.TryParse(t, out v))
            {
                // Besides "true" and "false", accepts yes, no, 1, 0 and -1, where -1 means true;
                // any other text is an error.
                if (t.Equals("yes", StringComparison.OrdinalIgnoreCase) 
                    || t.Equals("1", StringComparison.OrdinalIgnoreCase)
                    || t.Equals("-1", StringComparison.OrdinalIgnoreCase))
                {
                    v = true;
                }
                else if (t.Equals("no", StringComparison.OrdinalIgnoreCase) || t.Equals("0", StringComparison.OrdinalIgnoreCase))
                {
                    v = false;
                }
                else
                {
                    OnError(InvalidArgumentText + t);
                    return false;
                }
            }

            if (validate != null && !validate(v) && !OnError(InvalidArgumentText + v.ToString()))
            {
                return false;
            }

            return v;
        }


        /// <summary>
        /// A whole number means seconds, so "90" is 1:30; any other form goes to TimeSpan.Parse,
        /// which throws on bad input instead of calling OnError.
        /// </summary>
        public static TimeSpan ParseTimeSpan(string t)
        {
            if (t == null)
            {
                return TimeSpan.Zero;
            }

            int seconds;
            return int.TryParse(t, out seconds) ? TimeSpan.FromSeconds(seconds) : TimeSpan.Parse(t);
        }

        public long ReadLong(Predicate<long> validate = null)
        {
            if (IsEmpty)
            {
                OnError(MissingArgumentText);
                return 0;
            }

            var v = _cmdLine.Dequeue();
            return ParseLong(v, validate);
        }

        public long ParseLong(string t, Predicate<long> validate = null)
        {
            long v;
            // Decimal is tried first, so "10h" and "#FF" reach the hex path and "10" is always
            // ten.
            if (!long.TryParse(t, s_style, null, out v))
            {
                if (!fromhex(t, out v))
                {
                    OnError(InvalidArgumentText + t);
                    return 0;
                }
            }

            if (validate != null && !validate(v) && !OnError(InvalidArgumentText + v.ToString()))
            {
                return 0;
            }

            return v;
        }

        static bool fromhex(string t, out double value)
        {
            long v;
            if (fromhex(t, out v))
            {
                value = v;
                return true;
            }

            value = 0;
            return false;
        }

        /// <summary>
        /// Accepts an optional sign and then a "#", "0x" or "&amp;h" prefix or an "h" suffix, for
        /// example "-0x1F" gives -31; text without one of these markers is not hex.
        /// </summary>
        static bool fromhex(string t, out long value)
        {
            value = 0;
            t = t.Trim();
            var sign = "";
            if (t.StartsWith("-") || t.StartsWith("+"))
            {
                sign = t.Substring(0, 1);
                t = t.Substring(1);
            }
            if (t.StartsWith("#"))
            {
                t = t.TrimStart('#');
            }
            else if (t.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || t.StartsWith("&h", StringComparison.OrdinalIgnoreCase))
            {
                t = t.Substring(2);
            }
            else if (t.EndsWith("h", StringComparison.OrdinalIgnoreCase))
            {
                t = t.Substring(0, t.Length - 1);
            }
            else
            {
                return false;
            }

            // HexNumber reads up to 16 digits, so "0xFFFFFFFFFFFFFFFF" comes out as -1.
            if (!long.TryParse(t, NumberStyles.HexNumber, null, out value))
            {
                return false;
            }

            if (sign == "-")
            {
                value = -value;
            }

            return true;
        }

        public double ReadDouble(Predicate<double> validate = null)
        {
            if (IsEmpty)
            {
                OnError(MissingArgumentText);
                return 0.0;
            }

            var v = _cmdLine.Dequeue();
            return ParseDouble(v, validate);
        }

        public double ParseDouble(string t, Predicate<double> validate = null)
        {
            double v;
            if (!double.TryParse(t, s_style | NumberStyles.AllowDecimalPoint, null, out v))
            {
                if (!fromhex(t, out v))
                {
                    OnError(InvalidArgumentText + t);
                    return 0;
                }
            }

            if (validate != null && !validate(v) && !OnError(InvalidArgumentText + v.ToString()))
            {
                return 0;
            }

            return v;
        }

        public int ReadInt(Predicate<int> validate = null)
        {
            // The validator gets the value cut to int before the range check, so a value out of
            // range is checked in its truncated form.
            var l = validate == null ? ReadLong() : ReadLong(v => validate((int)v));
            if (l >= int.MinValue && l <= int.MaxValue)
            {
                return (int)l;
            }

            // Out of range for int: if the handler returns, the truncated value is returned.
            OnError(InvalidArgumentText + l.ToString());
            return (int)l;
        }

        public int ParseInt(string t, Predicate<int> validate = null)
        {
            var l = validate == null ? ParseLong(t) : ParseLong(t, v => validate((int)v));
            if (l >= int.MinValue && l <= int.MaxValue)
            {
                return (int)l;
            }

            OnError(InvalidArgumentText + l.ToString());
            return (int)l;
        }

        public T ReadEnum<T>(Predicate<T> validate = null) where T : struct
        {
            if (IsEmpty)
            {
                OnError(MissingArgumentText);
                return default(T);
            }

            var v = _cmdLine.Dequeue();
            return this.ParseEnum<T>(v, validate);
        }

        public T ParseEnum<T>(string t, Predicate<T> validate = null) where T : struct
        {
            T v;
            // "+", ";" and "|" become commas, so "Read|Write" combines flags; "-" and "." are
            // removed, so "read-only" matches ReadOnly. Case is ignored only when Comparison
            // ignores case.
            if (!Enum.TryParse((t.IndexOfAny(new[] { '+', ';', '|', '.', '-' }) >= 0) 
                ? t.Replace("+", ",").Replace(";", ",").Replace("|", ",").Replace("-", "").Replace(".", "") : t
                , Comparison == StringComparison.OrdinalIgnoreCase || Comparison == StringComparison.CurrentCultureIgnoreCase || Comparison == StringComparison.InvariantCultureIgnoreCase, out v))
            {
                OnError(InvalidArgumentText + t);
                return default(T);
            }

            if (validate != null && !validate(v) && !OnError(InvalidArgumentText + v.ToString()))
            {
                return default(T);
            }

            return v;
        }

        public bool InvalidArgument()
        {
            OnError(InvalidArgumentText + Next);
            return false;
        }
        public bool MissingArgument()
        {
            OnError(MissingArgumentText);
            return false;
        }

        /// <summary>
        /// True only when the front entry has a prefix followed by a name made only of letters or
        /// digits, up to any separator; for example "-5" counts as a switch, while "-" alone and
        /// "-a.b" do not.
        /// </summary>
        public bool IsSwitch()
        {
            if (!IsEmpty)
            {
                var n = Next;
                if (n != null)
                {
                    foreach (var q in SwitchPrefix)
                    {
                        if (n.StartsWith(q, Comparison))
                        {
                            if (n.Length > q.Length)
                            {
                                string e = n;
                                if (AllowSwitchWithValues && ValueSeparator != null && ValueSeparator.Length > 0)
                                {
                                    int ei = n.IndexOfAny(ValueSeparator);
                                    if (ei != -1)
                                    {
                                        e = e.Substring(0, ei);
                                    }
                                }
                                if (e.Substring(q.Length).All(char.IsLetterOrDigit))
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        public bool Run(Func<bool> b)
        {
            return b != null && b.Invoke();
        }
        
        public bool EnsureNotNull(params object[] value)
        {
            if (Enumerable.All(value, x => x != null))
            {
                return true;
            }

            OnError(MissingArgumentText);
            return false;
        }

        public bool EnsureNotNullMessage(string message, params object[] value)
        {
            if (Enumerable.All(value, x => x != null))
            {
                return true;
            }

            OnError(message);
            return false;
        }

        /// <summary>
        /// Reads a value only when the front entry is not a switch; otherwise leaves the queue
        /// unchanged and returns false.
        /// </summary>
        bool positional<T>(Func<Predicate<T>, T> reader, ref T value, Predicate<T> validate)
        {
            if (!IsSwitch())
            {
                value = reader(validate);
                return true;
            }
            return false;
        }

        bool positional<T>(Func<Predicate<T>, T> reader, Action<T> assign, Predicate<T> validate)
        {
            if (!IsSwitch())
            {
                assign(reader(validate));
                return true;
            }
            return false;
        }

        bool swtch<T>(string name, Func<Predicate<T>, T> reader, Func<string, Predicate<T>, T> parser, Action<T> assign, Predicate<T> validate)
        {
            string value;
            if (sw(name, AllowSwitchWithValues, out value))
            {
                if (value == null)
                {
                    assign(reader(validate));
                }
                else
                {
                    assign(parser(value, validate));
                }
                return true;
            }
            return false;
        }

        bool swtch<T>(string name, Func<Predicate<T>, T> reader, Func<string, Predicate<T>, T> parser, ref T value, Predicate<T> validate)
        {
            string val;
            if (sw(name, AllowSwitchWithValues, out val))
            {
                if (val == null)
                {
                    value = reader(validate);
                }
                else
                {
                    value = parser(val, validate);
                }
                return true;
            }
            return false;
        }

        bool swtch<T>(string name, Func<Predicate<T>, T> reader, Func<string, Predicate<T>, T> parser, ref T? value, Predicate<T> validate) where T : struct
        {
            string val;
            if (sw(name, AllowSwitchWithValues, out val))
            {
                if (val == null)
                {
                    value = reader(validate);
                }
                else
                {
                    value = parser(val, validate);
                }
                return true;
            }
            return false;
        }

        // Read a positional integer into value from command line
        public bool Positional(ref int value, Predicate<int> validate = null)
        {
            return positional(ReadInt, ref value, validate);
        }

        // Read a positional long integer into value from command line
        public bool Positional(ref long value, Predicate<long> validate = null)
        {
            return positional(ReadLong, ref value, validate);
        }

        // Read a positional double into value from command line
        public bool Positional(ref double value, Predicate<double> validate = null)
        {
            return positional(ReadDouble, ref value, validate);
        }

        // Read a positional string into value from command line
        public bool Positional(ref string value, Predicate<string> validate = null)
        {
            return positional(Read, ref value, validate);
        }

        // Read a positional enumeration into value from command line
        public bool Positional<TEnum>(ref TEnum value, Predicate<TEnum> validate = null) where TEnum : struct, IConvertible
        {
            return positional(this.ReadEnum<TEnum>, ref value, validate);
        }

        // Read a positional parameter into value from command line
        public bool Positional(ref bool value, Predicate<bool> validate = null)
        {
            return positional(ReadBool, ref value, validate);
        }

        // Read a positional integer into value from command line
        public bool Positional(ref int? value, Predicate<int> validate = null)
        {
            // The nullable is set only when a value was read, so an earlier value stays when the
            // front entry is a switch.
            var v = 0;
            var ok = positional(ReadInt, ref v, validate);
            if (ok)
            {
                value = v;
            }
            return ok;
        }

        // Read a positional long integer into value from command line
        public bool Positional(ref long? value, Predicate<long> validate = null)
        {
            var v = 0L;
            var ok = positional(ReadLong, ref v, validate);
            if (ok)
            {
                value = v;
            }
            return ok;
        }

        // Read a positional double into value from command line
        public bool Positional(ref double? value, Predicate<double> validate = null)
        {
            var v = 0.0;
            var ok = positional(ReadDouble, ref v, validate);
            if (ok)
            {
                value = v;
            }
            return ok;
        }

        // Read a positional enumeration into value from command line
        public bool Positional<TEnum>(ref TEnum? value, Predicate<TEnum> validate = null) where TEnum : struct, IConvertible
        {
            var v = default(TEnum);
            var ok = positional(this.ReadEnum<TEnum>, ref v, validate);
            if (ok)
            {
                value = v;
            }
            return ok;
        }

        // Read a positional parameter into value from command line
        public bool Positional(ref bool? value, Predicate<bool> validate = null)
        {
            var v = false;
            var ok = positional(ReadBool, ref v, validate);
            if (ok)
            {
                value = v;
            }
            return ok;
        }

        // Read a positional parameter into assign (not a switch) from command line
        public bool Positional(Action<bool> assign, Predicate<bool> validate = null)
        {
            return positional(ReadBool, assign, validate);
        }

        // Read a positional parameter into assign from command line
        public bool Positional(Action<int> assign, Predicate<int> validate = null)
        {
            return positional(ReadInt, assign, validate);
        }

        // Read a positional parameter of type long into assign from command line
        public bool Positional(Action<long> assign, Predicate<long> validate = null)
        {
            return positional(ReadLong, assign, validate);
        }

        // Read a positional parameter of type double into assign from command line
        public bool Positional(Action<double> assign, Predicate<double> validate = null)
        {
            return positional(ReadDouble, assign, validate);
        }

        // Read a positional parameter of type string into assign from command line
        public bool Positional(Action<string> assign, Predicate<string> validate = null)
        {
            return positional(Read, assign, validate);
        }

        // Read a positional parameter of enumeration type TEnum into assign from command line
        public bool Positional<TEnum>(Action<TEnum> assign, Predicate<TEnum> validate = null) where TEnum : struct, IConvertible
        {
            return positional(this.ReadEnum<TEnum>, assign, validate);
        }

        // Read a positional parameter from command line and try to assign it using a predicate
        public bool Positional(Predicate<string> tryAssign)
        {
            // tryAssign works as the validator: if it returns false, the error handler is called
            // with the value.
            return positional(Read, _ => 
            {
                // do nothing
            }, tryAssign);
        }

        // Read a boolean flag (switch) parameter with no values spplied
        public bool Flag(string name, Action action)
        {
            string value;
            if (sw(name, AllowSwitchWithValues, out value))
            {
                // A bare flag counts as true; "-name:false" still reports a match but skips the
                // action.
                if (value == null || this.ParseBool(value))
                {
                    action();
                }
                return true;
            }
            return false;
        }

        // Read a Boolean flag (switch) parameter with no values supplied
        public bool Flag(string name, ref bool value)
        {
            string v;
            if (sw(name, AllowSwitchWithValues, out v))
            {
                value = v == null || this.ParseBool(v);
                return true;
            }
            return false;
        }

        // Read a Boolean flag (switch) parameter with no value suppied and assign it to a given action
        public bool Flag(string name, Action<bool> assign)
        {
            string v;
            if (sw(name, AllowSwitchWithValues, out v))
            {
                assign(v == null || this.ParseBool(v));
                return true;
            }
            return false;
        }

        // Inverse bool switch. Switch to false if there are no values, otherwise use values if avaliable
        public bool FlagInverse(string name, ref bool value)
        {
            string v;
            if (sw(name, AllowSwitchWithValues, out v))
            {
                // A bare switch sets false; "-name:no" turns into true.
                value = v != null && !this.ParseBool(v);
                return true;
            }
            return false;
        }
        // Inverse Boolean switch. Switch to false if there are no values and if present, parse the supplied value and assign it to a given delegate
        public bool FlagInverse(string name, Action<bool> assign)
        {
            string v;
            // Values are always allowed here, even when AllowSwitchWithValues is false.
            if (sw(name, true, out v))
            {
                var b = v != null && !this.ParseBool(v);
                assign(b);
                return true;
            }
            return false;
        }

        //Func parameter that returns a bool
        public bool Func(Func<bool> func)
        {
            return func();
        }

        // Read a parameter in the form of a switch, i.e., -boolswitch:false, and assign it to the given variable.
        // For example, -verify:true.
        public bool Switch(string name, ref bool assign, Predicate<bool> validate = null)
        {
            return swtch(name, ReadBool, ParseBool, ref assign, validate);
        }

        // Read a switch parameter and assign it into (not a switch) from command line
        public bool Switch(string name, ref int assign, Predicate<int> validate = null)
        {
            return swtch(name, ReadInt, ParseInt, ref assign, validate);
        }

        // Read a switch parameter and assign it into (not a switch) from command line
        public bool Switch(string name, ref long assign, Predicate<long> validate = null)
        {
            return swtch(name, ReadLong, ParseLong, ref assign, validate);
        }

        // Read a switch parameter and assign it into (not a switch) from command line
        public bool Switch(string name, ref double assign, Predicate<double> validate = null)
        {
            return swtch(name, ReadDouble, ParseDouble, ref assign, validate);
        }

        // Read a switch parameter and assign it into (not a switch) from command line
        public bool Switch(string name, ref string assign, Predicate<string> validate = null)
        {
            return swtch(name, Read, ParseString, ref assign, validate);
        }

        // Read a switch parameter and assign it into (not a switch) from command line
        public bool Switch<TEnum>(string name, ref TEnum assign, Predicate<TEnum> validate = null) where TEnum : struct, IConvertible
        {
            return swtch(name, this.ReadEnum<TEnum>, this.ParseEnum<TEnum>, ref assign, validate);
        }

        // Switch parameter of type TimeSpan and assign it into (not a switch) from command line
        public bool Switch(string name, ref TimeSpan assign, Predicate<TimeSpan> validate = null)
        {
            var ts = TimeSpan.Zero;
            // The value goes through a local because a lambda cannot capture a ref parameter.
            if (Switch(name, (TimeSpan? a) => ts = a.Value, validate))
            {
                assign = ts;
                return true;
            }
            return false;
        }

        // Read a switch of type boolean(nullable) and asign it to (not a switch) from command line
        public bool Switch(string name, ref bool? assign, Predicate<bool> validate = null)
        {
            return swtch(name, ReadBool, ParseBool, ref assign, validate);
        }

        // Read a switch parameter of type int(nullable) and assign it into (not a switch) from command line
        public bool Switch(string name, ref int? assign, Predicate<int> validate = null)
        {
            return swtch(name, ReadInt, ParseInt, ref assign, validate);
        }

        // Read a switch parameter of type long(nullable) and assign it into (not a switch) from command line
        public bool Switch(string name, ref long? assign, Predicate<long> validate = null)
        {
            return swtch(name, ReadLong, ParseLong, ref assign, validate);
        }

        // Read a switch parameter of type double(nullable) and assign it into (not a switch) from command line
        public bool Switch(string name, ref double? assign, Predicate<double> validate = null)
        {
            return swtch(name, ReadDouble, ParseDouble, ref assign, validate);
        }

        // Read a switch parameter of type enum(nullable)(TEnum is System.Nullable) and assign it into (not a switch) from command line
        public bool Switch<TEnum>(string name, ref TEnum? assign, Predicate<TEnum> validate = null) where TEnum : struct, IConvertible
        {
            return swtch(name, this.ReadEnum<TEnum>, this.ParseEnum<TEnum>, ref assign, validate);
        }

        // Read a switch parameter of type TimeSpan (nullable) and assign it into (not a switch) from command line
        public bool Switch(string name, ref TimeSpan? assign, Predicate<TimeSpan> validate = null)
        {
            var t = TimeSpan.Zero;
            if (Switch(name, ref t, validate))
            {
                assign = t;
                return true;
            }
            return false;
        }

        // Read a switch parameter into (not a switch) an Action delegate from command line
        public bool Switch(string name, Action<bool> assign, Predicate<bool> validate = null)
        {
            return swtch(name, ReadBool, ParseBool, assign, validate);
        }

        // Read a switch parameter into (not a switch) an Action delegate from command line
        public bool Switch(string name, Action<int> assign, Predicate<int> validate = null)
        {
            return swtch(name, ReadInt, ParseInt, assign, validate);
        }

        // Read a switch parameter into (not a switch) an Action delegate from command line
        public bool Switch(string name, Action<long> assign, Predicate<long> validate = null)
        {
            return swtch(name, ReadLong, ParseLong, assign, validate);
        }

        // Read a switch parameter into (not a switch) an Action delegate from command line
        public bool Switch(string name, Action<double> assign, Predicate<double> validate = null)
        {
            return swtch(name, ReadDouble, ParseDouble, assign, validate);
        }

        // Read a switch parameter into (not a switch) an Action delegate from command line
        public bool Switch(string name, Action<string> assign, Predicate<string> validate = null)
        {
            return swtch(name, Read, ParseString, assign, validate);
        }

        // Read a switch parameter into (not a switch) an Action delegate from command line
        public bool Switch<TEnum>(string name, Action<TEnum> assign, Predicate<TEnum> validate = null) where TEnum : struct, IConvertible
        {
            return swtch(name, this.ReadEnum<TEnum>, this.ParseEnum<TEnum>, assign, validate);
        }

        /// <summary>
        /// With no inline value the next argument is read, and a missing one becomes TimeSpan.Zero.
        /// Text that fails validation returns false without calling OnError, and the switch stays
        /// consumed.
        /// </summary>
        public bool Switch(string name, Action<TimeSpan?> assign, Predicate<TimeSpan> validate = null)
        {
            string val;
            if (sw(name, AllowSwitchWithValues, out val))
            {
                if (val == null)
                {
                    val = Read(null);
                }
                var v = ParseTimeSpan(val);
                if (validate == null || validate(v))
                {
                    if (assign != null)
                    {
                        assign(v);
                    }
                    return true;
                }
            }
            return false;
        }

        // Read a switch parameter from command line and try to assign it using a predicate
        public bool Switch(string name, Predicate<string> tryAssign)
        {
            return swtch(name, Read, ParseString, _ => 
            {
                // do nothing
            }, tryAssign);
       }

        /// <summary>
        /// Matches only the front entry. Names may hold choices such as "v|verbose", and a prefix
        /// on name is ignored. With values allowed, "-name:value" puts the text after the first
        /// separator in value; a bare match leaves value null.
        /// </summary>
        bool sw(string name, bool allowValue, out string value)
        {
            // returns true if we have a match, and value is set to null if none specified but string if
            // one is specified
            value = null;
            if (IsEmpty || string.IsNullOrEmpty(name))
            {
                return false;
            }

            // If no choice matches, the loop goes on with the full name, which then cannot match
            // anything since entries never contain '|'.
            if (name.Contains('|'))
            {
                foreach (var m in name.Split('|'))
                {
                    if (sw(m, allowValue, out value))
                    {
                        return true;
                    }
                }
            }

            foreach (var swp in SwitchPrefix)
            {
                if (name.StartsWith(swp, Comparison))
                {
                    name = name.Substring(swp.Length);
                    break;
                }
            }

            if (ValueSeparator == null || ValueSeparator.Length == 0)
            {
                allowValue = false;
            }

            var next = _cmdLine.Peek(); // Next arg
            foreach (var swp in SwitchPrefix)
            {
                if (next.StartsWith(swp, Comparison))
                {
                    var n = next.Substring(swp.Length);
                    if (n.Equals(name, Comparison))
                    {
                        _cmdLine.Dequeue();
                        return true;
                    }

                    // The character right after the name must be a separator, so "-verbose" does
                    // not match name "v".
                    if (allowValue && n.StartsWith(name, Comparison) && name.Length < n.Length && ValueSeparator.Contains(n[name.Length]))
                    {
                        _cmdLine.Dequeue();
                        value = n.Substring(name.Length + 1);
                        return true;
                    }
                }
            }

            return false;
        }

        public string[] ToArray()
        {
            return _cmdLine.ToArray();
        }

        public override string ToString()
        {
            // The remaining arguments in quoted form, so SplitArgs can split them again.
            return QuoteArgs(ToArray());
        }
    }
}
