using System;
using System.Collections.Generic;
using System.Globalization;

namespace Obrabex.Common.Diagnostics
{
    /// <summary>
    /// An inclusive range of event ids, as listed in an "events" attribute such as "0,100-199".
    /// </summary>
    public sealed class TraceEventRange
    {
        public TraceEventRange(int from, int to)
        {
            From = from;
            To = to;
        }

        public int From { get; }

        public int To { get; }

        /// <summary>
        /// Ids and "a-b" ranges separated by ',', ';' or blanks; null, empty or "*" gives all ids.
        /// Text that is not a number throws FormatException.
        /// </summary>
        public static TraceEventRange[] Parse(string ranges)
        {
            if (string.IsNullOrWhiteSpace(ranges) || ranges.Trim() == "*")
                return new[] { new TraceEventRange(int.MinValue, int.MaxValue) };

            var list = new List<TraceEventRange>();
            foreach (var part in ranges.Split(new[] { ',', ';', ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // The search starts at 1 so a leading minus sign is read as part of the number.
                var dash = part.IndexOf('-', 1);
                var from = int.Parse(dash < 0 ? part : part.Substring(0, dash), CultureInfo.InvariantCulture);
                list.Add(new TraceEventRange(from, dash < 0 ? from : int.Parse(part.Substring(dash + 1), CultureInfo.InvariantCulture)));
            }
            return list.ToArray();
        }

        public static bool IsInRange(TraceEventRange[] ranges, int eventNo)
        {
            if (ranges == null)
                return true;
            foreach (var r in ranges)
            {
                if (eventNo >= r.From && eventNo <= r.To)
                    return true;
            }
            return false;
        }
    }
}
