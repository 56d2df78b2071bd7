/*
 * Decides whether a LogEvent passes a filter built from an event-type bitmask and optional message
 * and source wildcards. Setting a wildcard compiles it into a case-insensitive, anchored regex. A
 * leading '!' inverts that test, while "*", null or empty removes it. IsMatch applies the mask
 * first, then the message test, then the source test, and rejects at the first failure. IsDefault
 * reports whether all three are still at their pass-all settings.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

namespace Obrabex.Common.Diagnostics
{
    [Serializable]
    public class LogEventFilter : ILogEventFilter
    {
        string _message = "*";
        string _source = "*";
        /// <summary>
        /// Event types outside this set, such as Suspend, Resume and Transfer, are rejected by the
        /// default mask.
        /// </summary>
        const int DefaultEvents = (int) 
                (TraceEventType.Critical 
                |TraceEventType.Error 
                |TraceEventType.Warning
                |TraceEventType.Information
                |TraceEventType.Verbose
                |TraceEventType.Start
                |TraceEventType.Stop);

        int _eventTypes = DefaultEvents;

        Regex _messageRegex;
        bool _messageRegexNot;
        Regex _sourceRegex;
        bool _sourceRegexNot;

        public LogEventFilter()
        {
        }

        public int EventMask
        {
            get { return _eventTypes; }
            set { _eventTypes = value; }
        }

        public string MessageWildcard
        {
            get
            {
                return _message;
            }
            set
            {
                _message = value;
                if (!String.IsNullOrEmpty(_message) && _message != "*")
                {
                    // TrimStart drops every leading '!', and the check below reads the original
                    // first character. For example, "!err" matches as "err" with the result
                    // negated. A value of just "!" yields an empty pattern that matches any text,
                    // so negation rejects every event.
                    _messageRegex = new Regex(
                        WildcardToPattern(_message.TrimStart(new[] { '!' })), 
                        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
                    _messageRegexNot = (_message[0] == '!');
                }
                else
                {
                    _messageRegex = null;
                }
            }
        }

        public string SourceWildcard
        {
            get 
            { 
                return _source; 
            }
            set
            {
                _source = value;
                if (!String.IsNullOrEmpty(_source) && _source != "*")
                {
                    _sourceRegex = new Regex(
                        WildcardToPattern(_source.TrimStart(new[] { '!' })), 
                        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant);
                    _sourceRegexNot = (_source[0] == '!');
                }
                else
                {
                    _sourceRegex = null;
                }
            }
        }

        public bool IsMatch(LogEvent le)
        {
            if (le == null) { return false; }
            // The event type is tested bitwise against the mask. For example, Error passes only
            // while its bit is set in _eventTypes.
            if (((int)le.EventType & _eventTypes) == 0) { return false; }
            if (_messageRegex != null)
            {
                var matches = _messageRegex.IsMatch(le.Message);
                // When negated, a match rejects the event. Otherwise, a non-match rejects it.
                if (_messageRegexNot ? matches : !matches) { return false; }
            }
            if (_sourceRegex != null)
            {
                var matches = _sourceRegex.IsMatch(le.Source);
                if (_sourceRegexNot ? matches : !matches) { return false; }
            }
            return true;
        }

        public bool IsDefault
        {
            get 
            { 
                // This checks the compiled regex fields rather than the strings, so any wildcard
                // that cleared its regex still counts as default.
                return 
                    _eventTypes == DefaultEvents 
                    && _messageRegex == null
                    && _sourceRegex == null; 
            }
        }

        static public string WildcardToPattern(string wildcard)
        {
            if (wildcard == null || wildcard == "*" || wildcard == String.Empty)
            {
                return String.Empty;
            }

            // A wildcard without '*' becomes a substring test. For example, "err" becomes "*err*"
            // and then "^.*?err.*?$".
            if (!wildcard.Contains("*"))
            {
                wildcard = '*' + wildcard + '*';
            }
            while (true)
            {
                // Runs of stars are collapsed, so "a***b" becomes "a*b".
                wildcard = wildcard.Replace("**", "*");
                if (!wildcard.Contains("**"))
                {
                    break;
                }
            }
            // A wildcard made only of stars collapses to "*" and means no test at all.
            if (wildcard == "*")
            {
                return String.Empty;
            }

            StringBuilder sb = new StringBuilder(wildcard.Length);
            // The ^ and $ anchors force the whole text to match, which is why the '*' wrapping
            // above is needed for substring behaviour.
            sb.Append('^');
            for (int n = 0; n < wildcard.Length; n++)
            {
                char ch = wildcard[n];
                switch (ch)
                {
                    case '*':
                        sb.Append(@".*?");
                        break;

                    case '?':
                        sb.Append('.');
                        break;

                    default:
                        // Each other character is escaped, so '.', '(' and similar characters
                        // match literally.
                        sb.Append(Regex.Escape(new String(ch, 1)));
                        break;
                }
            }
            sb.Append('$');
            return sb.ToString();
        }
    }
}
