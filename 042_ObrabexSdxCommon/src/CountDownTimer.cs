/*
 * Estimates the time left for a job of known total size by extrapolating the stopwatch's elapsed
 * time over the progress made since a starting count. Callers create it (StartNew starts timing at
 * once, the constructor leaves it stopped), update Done as work completes, and read Remaining or
 * RemainingMillseconds, both built on RemainingTicks.
 */
using System;
using System.Diagnostics;

namespace Obrabex.Sdx.Common
{
    public class CountDownTimer
    {
        private readonly long _total;
        private long _done;
        /// <summary>
        /// Count already done when timing began; only progress beyond it is credited to the elapsed
        /// time.
        /// </summary>
        private readonly long _start;
        private readonly Stopwatch _timer = new Stopwatch();

        public static CountDownTimer StartNew(long start, long total)
        {
            CountDownTimer timer = new CountDownTimer(start, total);
            timer.Start();
            return timer;
        }
        /// <summary>
        /// Created Stopped.
        /// </summary>
        /// <param name="total">bytes or number of objects completed.</param>
        public CountDownTimer(long start, long total)
        {
            _total = total;
            _start = start;
        }

        public void Start()
        {
            _timer.Start();          
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public void Reset()
        {
            _timer.Reset();
        }

        public long Done
        {
            get { return _done; }
            set
            {
                if (_done != value)
                {
                    if (_done < 0)
                        throw new ArgumentOutOfRangeException();


                    // Values above the total are clamped to it.
                    if (value > _total)
                         value = _total;

                    _done = value;
               }
            }
        }

        public double PercentDone
        {
            get { return ((double)_done) / _total; }
        }

        public Stopwatch ElapsedTimer
        {
            get { return _timer; }
        }

        public long RemainingTicks
        {
            get
            {
                // Without progress since the start there is no rate, so zero is returned rather
                // than dividing by zero.
                if (Done - _start <= 0)
                {
                    return 0;
                }

                // Start 0, done 25, total 100, elapsed 1000 ticks: 1000/25 = 40 ticks per unit
                // (integer division), times 75 left = 3000 ticks.
                return ((_total - Done) * (ElapsedTimer.Elapsed.Ticks / (Done - _start)));
            }
        }

        public TimeSpan Remaining
        {
            get
            {
                return TimeSpan.FromTicks(RemainingTicks);
            }
        }

        public double RemainingMillseconds
        {
            get
            {
                // Long division truncates to whole milliseconds before the result becomes a
                // double.
                return RemainingTicks / TimeSpan.TicksPerMillisecond;
            }
        }

        public long RemainingCount
        {
            get
            {
                return _total - _done;
            }
        }
    }

}
