using Obrabex.Common.Diagnostics;
using System.Diagnostics;

namespace Obrabex.Sdx.PackageProcessor.Diagnostics
{
    ////////////////////////////////////////////////////////////////////////////
    /// <summary>
    /// Diagnostic event Ids in use by the PackageProcessing component.
    /// </summary>
    public enum EventIds
    {
        /// <summary>
        /// Indicates the start of the policy engine execution.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Starting DEM engine. Attachments: [{0}] Recipients: [{1}]", 2)]
        DemEngineStart = 70001,

        /// <summary>
        /// Indicates the successful termination of the policy engine execution.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "DEM engine completed. DEMs: [{0}]. Message: [{1}]. Elapsed: [{2}]", 3)]
        DemEngineComplete = 70002,

        /// <summary>
        /// Indicates the successful termination of the captured keyword matches.
        /// </summary>
        [TraceEventFormat(TraceEventType.Verbose, "Resolving captured matches completed.  Elapsed: [{0}]", 1)]
        CapturedMatchesResolved = 70003,
    }
}
