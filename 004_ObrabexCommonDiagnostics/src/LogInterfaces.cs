/*
 * Declares contracts for reading logs (raw lines, parsed records, time range and read position,
 * all cancellable), for filtering LogEvent values, and for forwarding counter and gauge metrics by
 * instance and uri.
 */
using System.Collections.Generic;
using System.Threading;

namespace Obrabex.Common.Diagnostics
{
    public interface ILogReader<T>
    {
        long Position { get; }

        string ReadLine(CancellationToken cancel);

        IEnumerable<T> Parse(string[] otherFields, CancellationToken cancel);

        LogTimeRange GetRange(CancellationToken cancel);
    }

    public interface ILogEventFilter
    {
        bool IsDefault { get; }

        bool IsMatch(LogEvent le);
    }

    public interface IMetricForwarder
    {
        void Increment(string instance, string uri, long by);

        void Set(string instance, string uri, long value);

        void Flush();

        void Reset();

        int ForwardNow();
    }
}
