/*
 * Builds and caches TraceSourceEx instances configured from registry switches. Create sets the
 * level from the stored log level, shares listeners between sources, and can mirror them into the
 * global Trace listeners. CreateAnalytics keeps its own cache and takes its level from the caller.
 * Empty names yield NullTraceSource.
 */
namespace Obrabex.Libraries.Diagnostics.Logging;

using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using Common.Diagnostics;
using Registrar.Contract;

public class TraceFactory : ITraceFactory
{
    private readonly IEsiRegistry _esiRegistry;
    private readonly List<object> _traceCache = new();
    private readonly List<object> _analyticsCache = new();
    private readonly List<TraceListener> _listeners = new();

    public TraceFactory(IEsiRegistry esiRegistry)
    {
        _esiRegistry = esiRegistry;
        // As the first Create call, this seeds _listeners with the primary source's remaining
        // listeners.
        Create<DiagnosticsEventIds>(PrimaryLogger.SourceName).Trace(DiagnosticsEventIds.LoggingStarted);
    }

    private static void ConfigureDemTracing<T>(TraceSourceEx<T> traceSource) where T : struct
    {
        var val = ConfigurationManager.AppSettings["DEM.Trace"];
        // Only an AppSettings value that parses as true enables this; listeners named Default and
        // ones already present are not added.
        if (!string.IsNullOrEmpty(val) && bool.TryParse(val, out var result) && result)
                foreach (TraceListener l in traceSource.Listeners)
                    if (!l.Name.Equals("Default") && !Trace.Listeners.Contains(l))
                        Trace.Listeners.Add(l);
    }

    public ITraceSource<T> Create<T>(string name) where T : struct
    {
        if (string.IsNullOrEmpty(name))
            return NullTraceSource<T>.Nul;

        // The cache is searched by event type only, so a later call with the same T and another
        // name returns the first source.
        var tracer = _traceCache.OfType<TraceSourceEx<T>>().FirstOrDefault();
        if (tracer is null)
        {
            tracer = TraceSourceEx.Create<T>(name, typeof(SquareTraceConvertor));
            tracer.Switch.Level = SourceLevels();
            AggregateListeners(tracer);
            ConfigureDemTracing(tracer);
            _traceCache.Add(tracer);
        }

        return tracer;
    }

    private void AggregateListeners<T>(TraceSourceEx<T> tracer) where T : struct
    {
        if (tracer.Name == PrimaryLogger.SourceName) RemoveListeners(tracer);

        // With an empty shared list, this source's listeners become that list. Otherwise
        // non-primary sources gain the shared non-Default listeners, and the primary source gains
        // none.
        switch (_listeners.Any())
        {
            case false:
                foreach (TraceListener l in tracer.Listeners)
                    _listeners.Add(l);
                return;
            case true when tracer.Name != PrimaryLogger.SourceName:
                _listeners
                    .Where(e => !e.Name.Equals("Default"))
                    .ToList()
                    .ForEach(l => tracer.Listeners.Add(l));
                return;
        }
    }

    private void RemoveListeners<T>(TraceSourceEx<T> tracer) where T : struct
    {
        var toRemove = new List<TraceListener>();
        foreach (TraceListener l in tracer.Listeners)
        {
            // Only names beginning with $ are checked; those not listed in the machine switch's
            // LoggingListeners are removed after the loop.
            if (!l.Name.StartsWith("$")) continue;
            if (!_esiRegistry.LocalMachineSwitch().LoggingListeners.Contains(l.Name)) toRemove.Add(l);
        }

        toRemove.ForEach(l => tracer.Listeners.Remove(l));
    }

    public ITraceSource<T> CreateAnalytics<T>(string name, SourceLevels levels) where T : struct
    {
        if (string.IsNullOrEmpty(name))
            return NullTraceSource<T>.Nul;

        // Unlike Create, the analytics cache matches on name as well as event type.
        var tracer = _analyticsCache.OfType<TraceSourceEx<T>>().FirstOrDefault(ex => ex.Name == name);
        if (tracer is null)
        {
            tracer = TraceSourceEx.Create<T>(name, typeof(SquareTraceConvertor));
            RemoveListeners(tracer);
            _analyticsCache.Add(tracer);
        }

        // Applied on every call, so the latest caller's levels win for a shared cached source.
        tracer.Switch.Level = levels;
        return tracer;
    }

    private int ReadLogLevel()
    {
        // Current-user level first, then local machine, defaulting to 4 when both are null.
        return _esiRegistry.CurrentUserSwitch().LogLevel ??
               _esiRegistry.LocalMachineSwitch().LogLevel ??
               4;
    }

    private SourceLevels SourceLevels()
    {
        // For example, 2 maps to Warning; unlisted values such as 7 fall back to Verbose.
        return ReadLogLevel() switch
        {
            0 => System.Diagnostics.SourceLevels.Off,
            1 => System.Diagnostics.SourceLevels.Error,
            2 => System.Diagnostics.SourceLevels.Warning,
            3 => System.Diagnostics.SourceLevels.Information,
            4 => System.Diagnostics.SourceLevels.Verbose,
            _ => System.Diagnostics.SourceLevels.Verbose
        };
    }
}
