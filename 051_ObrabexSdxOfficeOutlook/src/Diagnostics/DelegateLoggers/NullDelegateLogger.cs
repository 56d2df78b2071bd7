/*
 * A delegate logger that discards every trace call; SafeExecutionBuilder uses it when no trace
 * source can be created.
 */
namespace Obrabex.Sdx.Office.Outlook.Diagnostics.DelegateLoggers
{
    internal sealed class NullDelegateLogger : IDelegateLogger
    {
        public void Trace(AddinEventIds addInEventId, params object[] arguments)
        {
            //Do nothing
        }
    }
}
