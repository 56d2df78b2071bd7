/*
 * Helpers for log output: prefixing every line of a text block, lazily merging already sorted
 * sequences into one ordered stream, ordering LogEvent items by time, and writing event
 * descriptions as comma-separated lines. Event descriptions flow from enum values into
 * LogEventInfo, are sorted by event id, and are written one line each with the format string
 * escaped. The comparer and the merge are independent, and MergeSorted takes any comparer,
 * TimeComparer included.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Globalization;

namespace Obrabex.Common.Diagnostics
{
    public static class LogEventTools
    {
        public static readonly IComparer<LogEvent> TimeComparer = new LogEventTimeComparer();

        /// <summary>
        /// The whole text is right-trimmed first, which drops trailing blank lines; each remaining
        /// line is right-trimmed, prefixed and ended with a newline. Example: "a \nb\n\n" with
        /// "&gt; " gives "&gt; a" and "&gt; b" on two lines. Null text or an empty prefix returns
        /// the input as is.
        /// </summary>
        public static string AddPrefixPerLine(string text, string prefix)
        {
            if (text == null || string.IsNullOrEmpty(prefix))
                return text;

            StringBuilder sb = new StringBuilder();
            var sr = new StringReader(text.TrimEnd());
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                sb.Append(prefix);
                sb.AppendLine(line.TrimEnd());
            }
            return sb.ToString();

        }

        /// <summary>
        /// Each source must already be sorted by comparer. No sources give an empty array, and one
        /// source is returned itself. With three sources, [1,5], [2,6] and [3,4], the last is
        /// merged against the merge of the first two, giving 1,2,3,4,5,6.
        /// </summary>
        public static IEnumerable<T> MergeSorted<T>(IComparer<T> comparer, params IEnumerable<T>[] sources)
        {
            if (sources == null || sources.Length == 0)
                return new T[0];

            if (sources.Length == 1)
                return sources[0];

            if (sources.Length == 2)
                return mergeSorted(comparer, sources[0], sources[1]);

            var first = new IEnumerable<T>[sources.Length - 1];
            Array.Copy(sources, first, first.Length);

            // sources.Last() could/should be lazy, so keep it lazy and recurse pairwise
            return mergeSorted(comparer, sources[sources.Length - 1], MergeSorted(comparer, first));
        }

        /// <summary>
        /// This is an iterator, so nothing is read until enumeration starts, and both enumerators
        /// are disposed when it ends or is abandoned.
        /// </summary>
        private static IEnumerable<T> mergeSorted<T>(IComparer<T> comparer, IEnumerable<T> first, IEnumerable<T> second)
        {
            using (IEnumerator<T> firstEnumerator = first.GetEnumerator())
            using (IEnumerator<T> secondEnumerator = second.GetEnumerator())
            {
                bool elementsLeftInFirst = firstEnumerator.MoveNext();
                bool elementsLeftInSecond = secondEnumerator.MoveNext();

                while (elementsLeftInFirst || elementsLeftInSecond)
                {
                    if (!elementsLeftInFirst)
                    {
                        do { yield return secondEnumerator.Current; }
                        while (secondEnumerator.MoveNext());
                        yield break;
                    }
                    if (!elementsLeftInSecond)
                    {
                        do { yield return firstEnumerator.Current; }
                        while (firstEnumerator.MoveNext());
                        yield break;
                    }

                    // Only a strictly smaller first element wins, so on ties the element from
                    // second comes out first.
                    if (comparer.Compare(firstEnumerator.Current, secondEnumerator.Current) < 0)
                    {
                        yield return firstEnumerator.Current;
                        elementsLeftInFirst = firstEnumerator.MoveNext();
                    }
                    else
                    {
                        yield return secondEnumerator.Current;
                        elementsLeftInSecond = secondEnumerator.MoveNext();
                    }
                }
            }
        }

        private class LogEventTimeComparer : IComparer<LogEvent>
        {
            /// <summary>
            /// Null sorts before any event and two nulls are equal. Events compare by TimeUtc, then
            /// Ticks, then Message, so events with equal timestamps still get a fixed order.
            /// </summary>
            public int Compare(LogEvent x, LogEvent y)
            {
                if (y == null)
                    return x != null ? 1 : 0;
                if (x == null)
                    return -1;

                if (x.TimeUtc < y.TimeUtc)
                    return -1;
                if (x.TimeUtc > y.TimeUtc)
                    return 1;

                if (x.Ticks < y.Ticks)
                    return -1;
                if (x.Ticks > y.Ticks)
                    return 1;

                return x.Message.CompareTo(y.Message);
            }
        }
        public struct LogEventInfo
        {
            public string Source;
            public string EventName;
            public int EventId;
            public TraceEventFormatAttribute Format;

            public LogEventInfo(string source, string eventName, int eventId, TraceEventFormatAttribute format)
            {
                Source = source;
                EventName = eventName;
                EventId = eventId;
                Format = format;
            }

            public LogEventInfo(string source, ValueType evt)
            {
                Source = source;
                EventName = evt.ToString();
                // The unboxing cast requires the enum's underlying type to be int; any other
                // underlying type throws InvalidCastException.
                EventId = (int)evt;
                Format = TraceEventFormatAttribute.GetFormat(evt.GetType(), evt);
            }
        }
        private static readonly char[] s_csvSpecialChars = new char[] { '\r', '\n', '\t', '\\', ',', '\"' };

        public static void WriteEventInfo(TextWriter tw, IEnumerable<LogEventInfo> info)
        {
            foreach (var evtInfo in info)
                tw.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4},{5}",
                     evtInfo.Source, evtInfo.Format.EventType, evtInfo.EventId, evtInfo.EventId,
                     evtInfo.Format.ArgumentCount, escapeCsv(evtInfo.Format.FormatString)));
        }

        /// <summary>
        /// Collects every value of each enum type under its source name and sorts them all together
        /// by EventId. List.Sort is unstable, so entries with equal ids may appear in any order.
        /// </summary>
        public static void WriteEventInfo(TextWriter tw, IEnumerable<KeyValuePair<string, Type>> enumTypes)
        {
            var sorted = new List<LogEventInfo>();

            foreach (var logNameAndType in enumTypes)
                foreach (var value in Enum.GetValues(logNameAndType.Value))
                    sorted.Add(new LogEventInfo(logNameAndType.Key, (ValueType)value));

            sorted.Sort((LogEventInfo a, LogEventInfo b) => a.EventId - b.EventId);

            WriteEventInfo(tw, sorted);
        }

        /// <summary>
        /// Backslashes are doubled before control characters are replaced, so the backslashes added
        /// by those replacements stay single. Example: a,"b" becomes "a,""b""" with surrounding
        /// quotes. Text without special characters comes back unchanged.
        /// </summary>
        private static string escapeCsv(string p)
        {
            if (string.IsNullOrEmpty(p) || p.IndexOfAny(s_csvSpecialChars) == -1)
                return p;

            p = p.Replace("\\", "\\\\");
            p = p.Replace("\n", "\\n");
            p = p.Replace("\t", "\\t");
            p = p.Replace("\r", "\\r");

            if (p.IndexOf('"') != -1)
                p = p.Replace("\"", "\"\"");

            return '\"' + p + '\"';
        }
    }
}
