/*
 * Fault raised when diagnostic report generation fails, wrapping the underlying fault as its inner
 * fault with a fixed code and message.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Faults
{
    internal sealed class DiagnosticReportGenerationFault : Fault
    {
        internal DiagnosticReportGenerationFault(FaultSource source, Fault innerFault)
            : base(
                3759144962,
                $"A problem occurred while generating the diagnostic report.  " +
                    $"Please see the inner fault for more details.",
                source,
                innerFault)
        {
        }
    }
}
