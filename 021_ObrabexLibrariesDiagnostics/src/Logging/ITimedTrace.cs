/*
 * Runs an action, logs its duration, and returns an operation id.
 */
namespace Obrabex.Libraries.Diagnostics.Logging;

public interface ITimedTrace
{
    Guid Trace(Action methodToTime, bool throws = false);
}
