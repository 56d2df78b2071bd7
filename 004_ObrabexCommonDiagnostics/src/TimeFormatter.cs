/*
 * Formats trace timestamps as ISO 8601 text with up to seven fractional digits, where digits
 * beyond milliseconds come from a per-event counter instead of the clock. GetStableTicks gives
 * each TraceEventCache one number, kept in a ConditionalWeakTable so formatting the same event
 * twice yields the same digits and entries go away with the cache.
 */
#pragma warning disable CA1031
namespace Obrabex.Common.Diagnostics
{
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Threading;

    public static class TimeFormatter
    {
        private static readonly ConditionalWeakTable<TraceEventCache, BoxIt> s_times = new ConditionalWeakTable<TraceEventCache, BoxIt>();

        /// <summary>
        /// Shared counter, seeded from the clock below 9600 and advanced once per new event.
        /// </summary>
        private static long s_tick = DateTime.UtcNow.Ticks % 9600;

        private class BoxIt
        {
            public uint Value;
        }

        public static uint GetStableTicks(TraceEventCache cache)
        {
            BoxIt ret;
            if (s_times.TryGetValue(cache, out ret))
            {
                return ret.Value;
            }

            lock (s_times)
            {
                if (s_times.TryGetValue(cache, out ret))
                {
                    return ret.Value;
                }

                // Values stay under 10000; above 9900 the returned value becomes a clock-derived
                // number below 2050 and s_tick takes the previous value.
                var rnd = Interlocked.Increment(ref s_tick) % 10000;

                if (rnd > 9900)
                {
                    // This is OK under write lock.
                    s_tick = Interlocked.Exchange(ref rnd, 
                        (DateTime.UtcNow.Ticks % 2000) + (rnd % 50));
                }

                s_times.Add(cache, new BoxIt { Value = (uint)rnd });
                return (uint)rnd;
            }
        }

        public static string FormatTime(TraceEventCache cache, int fractions, bool local)
        {
            var ts = cache.Timestamp;
            var tm = cache.DateTime;
            var stableTicks = GetStableTicks(cache);

            return FormatTime(tm, stableTicks, fractions, local);
        }

        public static string FormatTime(DateTime tm, uint stableTicks, int fractions, bool local)
        {
            if (local)
            {
                tm = tm.ToLocalTime();
            }
            else
            {
                tm = tm.ToUniversalTime();
            }

            stableTicks = stableTicks % 10000;

            // Microsoft for example: https://docs.microsoft.com/en-us/message-analyzer/datetime-format-string-examples
            string f;
            // Zero to three digits come from the clock; four to six add leading digits of the
            // stable ticks after milliseconds; seven or more add all four: 123 ms with ticks 42
            // gives ".1230042".
            switch (fractions)
            {
            case 0:
                f = string.Empty;
                break;
            case 1:
                f = ".f";
                break;
            case 2:
                f = ".ff";
                break;
            case 3:
                f = ".fff";
                break;

            case 4:
                f = ".fff'" + (stableTicks / 1000).ToString("0") + "'";
                break;
            case 5:
                f = ".fff'" + (stableTicks / 100).ToString("00") + "'";
                break;
            case 6:
                f = ".fff'" + (stableTicks / 10).ToString("000") + "'";
                break;
            default:
                f = ".fff'" + stableTicks.ToString("0000") + "'";
                break;
            }

            // The K specifier adds "Z" for UTC times and the offset for local ones.
            var tmzone = 'K';

            return tm.ToString("yyyy-MM-ddTHH:mm:ss" + f + tmzone, CultureInfo.InvariantCulture);
        }

        public static string FormatTime(DateTime tm, int fractions, bool local)
        {
            // The low 32 bits of the tick count stand in for the stable ticks.
            return FormatTime(tm, unchecked((uint)tm.Ticks), fractions, local);
        }

        /// <summary>
        /// CommonFormat1: UTC with milliseconds, e.g. "2024-01-31T12:00:00.123Z".
        /// </summary>
        public static string FormatTime(DateTime tm, TimeFormat format)
        {
            return tm.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string FormatTime(TraceEventCache cache, TimeFormat format)
        {
            return FormatTime(cache.DateTime, format);
        }
    }
}
