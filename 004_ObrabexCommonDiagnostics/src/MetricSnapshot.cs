/*
 * Groups one process's measurements under a source; ReportTime defaults to the UTC creation time,
 * and ToString shows the source and report time.
 */
using System;
using System.Collections.Generic;

namespace Obrabex.Common.Diagnostics
{
    public class MetricSnapshot
    {
        public DateTime ReportTime = DateTime.UtcNow;
        public string Source;
        public string MachineName;
        public string ProcessName;
        public int ProcessId;
        public List<MetricMeasurement> Measurements = new List<MetricMeasurement>();
        public Guid CorrellationId;
        public DateTime StartedAt;

        public override string ToString()
        {
            return $"Metrics({Source},{ReportTime})";
        }
    }
}
