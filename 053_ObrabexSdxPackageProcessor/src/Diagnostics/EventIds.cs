/*
 * Trace event identifiers for the package processor; each attribute gives the trace level, the
 * message format and how many arguments that format takes.
 */
using System.Diagnostics;
using System.Diagnostics.Tracing;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Sdx.PackageProcessor.Diagnostics {
	public enum EventIds {

		#region Clientside DEM engine
		/// <summary>
		/// The trailing number matches the placeholders in the format, here 2 for {0} and {1}.
		/// </summary>
		[TraceEventFormatAttribute(TraceEventType.Verbose, "Starting DEM engine. Attachments: [{0}] Recipients: [{1}]", 2)]
		DemEngineStart=70001,

		[TraceEventFormatAttribute(TraceEventType.Verbose, "DEM engine completed. DEMs: [{0}]. Message: [{1}]. Elapsed: [{2}]", 3)]
		DemEngineComplete=70002,
		#endregion

		#region Common
		[TraceEventFormatAttribute(TraceEventType.Verbose, "Resolving captured matches completed.  Elapsed: [{0}]", 1)]
		CapturedMatchesResolved=70003,
		#endregion



	}
}
