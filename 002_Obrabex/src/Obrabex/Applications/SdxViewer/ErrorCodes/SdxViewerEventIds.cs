/*
 * Defines the SdxViewer's event log IDs, each tagged through TraceEventFormat with a trace
 * severity and message text.
 */
using System.Diagnostics;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Applications.SdxViewer.ErrorCodes
{
    /// <summary>
    /// Eventlog messages for the SdxViewer application
    /// Message numbering range: 50001 - 60000
    /// </summary>
    public enum SdxViewerEventIds
    {
        /// <summary>
        /// Only the startup event is informational; the other two are logged as Critical.
        /// </summary>
        [TraceEventFormat(TraceEventType.Information, "Sdx Viewer startup event")]
        SdxViewerStartup = 50001,

        [TraceEventFormat(TraceEventType.Critical, "Unexpected exception")]
        UnexpectedException = 50002,

        [TraceEventFormat(TraceEventType.Critical, "Invalid Parameters supplied")]
        InvalidParameters = 50003
    }
}
