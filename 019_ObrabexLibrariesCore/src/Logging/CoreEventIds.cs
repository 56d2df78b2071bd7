/*
 * Defines the core event ids, each tagged with a severity, a message template and a number
 * matching its placeholder count.
 */
using Obrabex.Common.Diagnostics;
using System.Diagnostics;

namespace Obrabex.Libraries.Core.Logging
{
    public enum CoreEventIds
    {
        [TraceEventFormat(TraceEventType.Error, "Fault with code=[0x{0}] and problem=[{1}] occurred in method=[{2}] of file=[{3} (line={4})]", 5)]
        GenericFault = 62001,

        [TraceEventFormat(TraceEventType.Error, "Caught exception of type=[{0}] with message=[{1}]", 2)]
        GenericException = 62002,
    }
}
