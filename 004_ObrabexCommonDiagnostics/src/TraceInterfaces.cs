using System;
using System.Diagnostics;

namespace Obrabex.Common.Diagnostics
{
    /// <summary>
    /// A named logger: level checks, scopes and formatted events.
    /// </summary>
    public interface ITraceSource
    {
        string Name { get; }

        IDisposable BeginScope<TState>(TState state);

        bool IsEnabled(TraceEventType logLevel);

        void Log<TState>(TraceEventType logLevel, int eventId, TState state, Exception exception, Func<TState, Exception, string> formatter);
    }

    /// <summary>
    /// A source whose events are the values of the enum T, formatted from their [TraceEventFormat].
    /// </summary>
    public interface ITraceSource<T> : ITraceSource where T : struct
    {
        bool IsEnabled(T code);

        void Trace(T code, Func<object[]> arguments);

        void Trace(T code, params object[] arguments);

        void Trace(TraceEventType etOverride, T code, Func<object[]> arguments);

        void Trace(TraceEventType etOverride, T code, params object[] arguments);
    }

    /// <summary>
    /// Converts one trace argument to the value put in the format string. Implementations used as a
    /// default convertor type need a constructor taking the source.
    /// </summary>
    public interface ITraceArgumentConvertor
    {
        object Convert(TraceEventFormatAttribute te, object argValue);
    }

    /// <summary>
    /// An entry of the logical call context stack kept by <see cref="LogicalFlow"/>.
    /// </summary>
    public interface ILogicalOperation
    {
        Guid Id { get; }
    }

    /// <summary>
    /// Marks a method whose named parameter is a composite format string.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class StringFormatMethodAttribute : Attribute
    {
        public StringFormatMethodAttribute(string formatParameterName)
        {
            FormatParameterName = formatParameterName;
        }

        public string FormatParameterName { get; }
    }
}
