using System;

namespace Obrabex.Common.Diagnostics
{
    /// <summary>
    /// Columns and outputs of <see cref="ReadableTraceListener"/> and the JSON listeners, set with the
    /// "extraOptions" attribute (comma-separated names).
    /// </summary>
    [Flags]
    public enum ReadableTraceOutputOptions
    {
        None = 0,
        LocalTime = 0x1,
        Host = 0x2,
        AppDomainId = 0x4,
        AppDomainFriendlyName = 0x8,
        AppDomainName = 0x10,
        Source = 0x20,
        EventType = 0x40,
        EventId = 0x80,
        RequestId = 0x100,
        SingleLine = 0x200,
        FailCallstack = 0x400,
        OutputDebugString = 0x800,
        OutputConsole = 0x1000,
        ExtendedExceptions = 0x2000,
        Credentials = 0x4000,
        IdSiblingLogLevel = 0x8000,
        LogHost = 0x10000,
        SiblingLogs = 0x20000,
        Default = Source | EventType | EventId,
    }

    /// <summary>
    /// Options of <see cref="SharedWriter"/>. AutoFlush, NeverSplit, FlushEveryEvent and AlwaysOpen are
    /// accepted and ignored: the writer already writes each completed event and keeps its file open.
    /// </summary>
    [Flags]
    public enum SharedWriterOptions
    {
        None = 0,
        SharedByDefault = 0x1,
        InitImmediately = 0x2,
        RegisterFlushAll = 0x4,
        InitExplicit = 0x8,
        AutoFlush = 0x10,
        NeverSplit = 0x20,
        FlushEveryEvent = 0x40,
        AlwaysOpen = 0x80,
    }

    public enum TimeFormat
    {
        /// <summary>ISO-8601 in UTC with milliseconds, e.g. 2024-01-31T12:00:00.123Z.</summary>
        CommonFormat1,
    }

    public enum SyslogFormat
    {
        RFC3164,
        RFC5424,
    }

    public enum MetricType
    {
        Counter,
        Gauge,
    }
}
