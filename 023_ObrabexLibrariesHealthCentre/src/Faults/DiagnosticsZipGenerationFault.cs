/*
 * Fault for a failed diagnostics zip build, carrying its own fixed code and passing the caller's
 * source and inner fault to the base.
 */
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Faults
{
    internal sealed class DiagnosticsZipGenerationFault : Fault
    {
        internal DiagnosticsZipGenerationFault(FaultSource source, Fault innerFault)
            : base(
                3759144964,
                $"A problem occurred while generating the diagnostics zip file. Please see the inner fault for more details.",
                source,
                innerFault)
        {
        }
    }
}
