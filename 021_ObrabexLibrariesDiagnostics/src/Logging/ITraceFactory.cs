/*
 * Creates trace sources keyed by event enum; CreateAnalytics also sets the switch level.
 */
namespace Obrabex.Libraries.Diagnostics.Logging;

using System.Diagnostics;
using Common.Diagnostics;

public interface ITraceFactory
{
    ITraceSource<T> Create<T>(string name) where T : struct;

    ITraceSource<T> CreateAnalytics<T>(string name, SourceLevels levels) where T : struct;
}
