/*
 * Public fault for a failure to list installed Outlook COM add-ins, wrapping the causing fault
 * with a fixed code and message.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Faults
{
    public sealed class OutlookComAddInRetrievalFault : Fault
    {
        public OutlookComAddInRetrievalFault(FaultSource source, Fault innerFault)
            : base(
                3759144963,
                $"A problem occurred while retrieving the list of installed Outlook COM add-ins.  Please see the inner fault for more details.",
                source,
                innerFault)
        {
        }
    }
}
