/*
 * Counts events over a sliding time period by adding each increment to short time windows and
 * summing those still young enough. It also keeps a running total since the last reset. Every
 * member locks the window list, so calls from several threads are serialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Obrabex.Sdx.Server.Utilities
{
    public class CounterOverPeriod
    {
        long _totalCount;
        readonly TimeSpan _period;
        readonly List<Window> _throttleList;
        readonly TimeSpan _timeSlice;

        public CounterOverPeriod(TimeSpan period, int buckets = 10)
        {
            _period = period;
            _totalCount = 0;
            _throttleList = new List<Window>(buckets);
            // Each window spans a hundredth of the period, e.g. a 60 s period gives 600 ms
            // windows.
            _timeSlice = TimeSpan.FromMilliseconds(_period.TotalMilliseconds / 100);
        }

        public long Increment(long n = 1)
        {
            lock (_throttleList)
            {
                _totalCount += n;
                // Windows older than the period plus one slice are dropped, so with 60 s a window
                // expires after 60.6 s and the sum can reach up to one slice beyond the period.
                _throttleList.RemoveAll(x => x.StartedAt.Elapsed > (_period + _timeSlice));
                var lastBucket = _throttleList.LastOrDefault();
                if (lastBucket == null || lastBucket.StartedAt.Elapsed > _timeSlice)
                    _throttleList.Add(lastBucket = new Window());
                lastBucket.Count += n;
                return _throttleList.Sum(x => x.Count);
            }
        }

        public long OverPeriodCount
        {
            get
            {
                lock (_throttleList)
                {
                    _throttleList.RemoveAll(x => x.StartedAt.Elapsed > _period + _timeSlice);
                    return _throttleList.Sum(x => x.Count);
                }
            }
        }

        public void Reset()
        {
            lock (_throttleList)
            {
                _totalCount = 0;
                _throttleList.Clear();
            }
        }

        public long TotalCount
        {
            get
            {
                lock (_throttleList)
                {
                    return _totalCount;
                }
            }
        }

        public TimeSpan Period { get { return _period; } }

        class Window
        {
            public long Count;
            public readonly Stopwatch StartedAt = Stopwatch.StartNew();
        }
    }
}
