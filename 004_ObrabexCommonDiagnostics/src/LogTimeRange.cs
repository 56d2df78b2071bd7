using System;
using System.Globalization;

namespace Obrabex.Common.Diagnostics
{
    /// <summary>
    /// Inclusive UTC time window; an end left unset stays at DateTime.MinValue or MaxValue, so that
    /// side is open.
    /// </summary>
    public sealed class LogTimeRange
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LogTimeRange"/> class.
        /// </summary>
        public LogTimeRange()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogTimeRange"/> class.
        /// </summary>
        /// <param name="from">The starting date time filter or null to always pass the filter.</param>
        /// <param name="to">The end date time filter or null to always pass the filter.</param>
        public LogTimeRange(DateTime? from, DateTime? to)
        {
            // ToUniversalTime treats an Unspecified kind as local time and converts it.
            if (from is DateTime fUtc)
                FromUtc = fUtc.ToUniversalTime();
            if (to is DateTime tUtc)
                ToUtc = tUtc.ToUniversalTime();
        }

        /// <summary>
        /// Indicates that a time range contains neither start, nor end time.
        /// Applied filters effectively include all time range.
        /// </summary>
        public bool IsEmpty => FromUtc == DateTime.MinValue && ToUtc == DateTime.MaxValue;

        /// <summary>
        /// Checks if the date time falls within the time range setting.
        /// </summary>
        /// <param name="tm">The date time value to test.</param>
        /// <returns>true if the date time falls within the range, including beginning and end filter times.</returns>
        public bool IsInRange(DateTime tm)
        {
            // Unlike the constructor, only Local is converted here; Unspecified values are
            // compared as already UTC.
            if (tm.Kind == DateTimeKind.Local)
                tm = tm.ToUniversalTime();

            return tm >= FromUtc && tm <= ToUtc;
        }

        /// <summary>
        /// Universal start time for the applied filter.
        /// </summary>
        public readonly DateTime
            FromUtc = DateTime.MinValue;

        /// <summary>
        /// Universal end time for the applied filter.
        /// </summary>
        public readonly DateTime
            ToUtc = DateTime.MaxValue;

        public override bool Equals(object obj)
        {
            return obj is LogTimeRange tr
                && tr.FromUtc == FromUtc
                && tr.ToUtc == ToUtc;
        }

        public override int GetHashCode()
        {
            // XOR pairs the two hashes; swapping the ends gives the same hash, which is allowed
            // because Equals still tells them apart.
            return FromUtc.GetHashCode() ^ ToUtc.GetHashCode();
        }

        public override string ToString()
        {
            if (IsEmpty)
                return "( Empty )";

            if (FromUtc == DateTime.MinValue)
                return string.Format(CultureInfo.InvariantCulture, "( - {0:o} )", ToUtc);

            if (ToUtc == DateTime.MaxValue)
                return string.Format(CultureInfo.InvariantCulture, "( {0:o} - )", FromUtc);

            return string.Format(CultureInfo.InvariantCulture, "( {0:o} - {1:o} )", FromUtc, ToUtc);
        }
    }
}
