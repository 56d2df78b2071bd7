/*
 * Trace events for policy synchronisation; the attribute gives each code its level and message
 * format, and the failed event's {0} takes the failure reason.
 */
namespace Obrabex.Libraries.Policies.ErrorCodes
{
    using Obrabex.Common.Diagnostics;
    using System.Diagnostics;

    public enum TraceEventCodes
    {
        [TraceEventFormat(TraceEventType.Information, "Policy Synchronize Succeeded", 0)]
        PolicySynchronizeSucceeded = 40001,

        [TraceEventFormat(TraceEventType.Warning, "Policy Synchronize Failed: Reason = {0}", 1)]
        PolicySynchronizeFailed = 40002,
    }
}
