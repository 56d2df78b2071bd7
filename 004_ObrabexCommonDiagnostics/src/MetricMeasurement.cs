/*
 * One reading of a metric for a named instance, printed as instance:uri=value.
 */
using System;

namespace Obrabex.Common.Diagnostics
{
    public class MetricMeasurement
    {
        public string Instance;
        public string Uri;
        public long ElapsedMs;
        public long Value;

        public override string ToString()
        {
            return $"{Instance}:{Uri}={Value}";
        }
    }
}
