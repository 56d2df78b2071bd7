/*
 * Trace event identifiers for the processor, numbered 70001 through 70020. Each one carries a
 * Verbose format string. Most come in started/finished pairs whose finishing event reports the
 * elapsed time.
 */
using System.Diagnostics;
using Obrabex.Common.Diagnostics;

namespace Obrabex.Libraries.DemProcessor.Logging
{
	public enum EventIds
	{
		/// <summary>
		/// In every entry, the trailing number equals the number of placeholders in its format.
		/// Here there are two, for attachments and recipients, and DemEngineComplete has three.
		/// </summary>
		[TraceEventFormat(TraceEventType.Verbose, "Starting DEM engine. Attachments: [{0}] Recipients: [{1}]", 2)]
		DemEngineStart = 70001,

		[TraceEventFormat(TraceEventType.Verbose, "DEM engine completed. DEMs: [{0}]. Message: [{1}]. Elapsed: [{2}]", 3)]
		DemEngineComplete = 70002,

		[TraceEventFormat(TraceEventType.Verbose, "Resolving captured matches completed.  Elapsed: [{0}]", 1)]
		CapturedMatchesResolved = 70003,

		[TraceEventFormat(TraceEventType.Verbose, "RequestOpinionTags Method Started.", 0)]
		RequestOpinionTagsMethodStarted = 70004,

		[TraceEventFormat(TraceEventType.Verbose, "RequestOpinionTags Method Finished. Elapsed [{0}]", 1)]
		RequestOpinionTagsMethodFinished = 70005,
		
		[TraceEventFormat(TraceEventType.Verbose, "ResolveCapturedMatches Method Started.", 0)]
		ResolveCapturedMatchesMethodStarted = 70006,

		[TraceEventFormat(TraceEventType.Verbose, "ResolveCapturedMatches Method Finished. Elapsed [{0}]", 1)]
		ResolveCapturedMatchesMethodFinished = 70007,

		[TraceEventFormat(TraceEventType.Verbose, "CalculateHashCaptures Method Started.", 0)]
		CalculateHashCapturesMethodStarted = 70008,

		[TraceEventFormat(TraceEventType.Verbose, "CalculateHashCaptures Method Finished. Elapsed [{0}]", 1)]
		CalculateHashCapturesMethodFinished = 70009,

		/// <summary>
		/// Per-file scoring events take the file as {0}. The completed and cancelled forms add the
		/// elapsed time as {1}.
		/// </summary>
		[TraceEventFormat(TraceEventType.Verbose, "Score calculation for file [{0}] started.", 1)]
		FileScoreCalculationStarted = 70010,

		[TraceEventFormat(TraceEventType.Verbose, "Score calculation for file [{0}] completed. Elapsed [{1}]", 2)]
		FileScoreCalculationCompleted = 70011,

		[TraceEventFormat(TraceEventType.Verbose, "PairCapturesToHashes for file [{0}] started. ", 1)]
		PairCapturesToHashesStarted = 70012,

		[TraceEventFormat(TraceEventType.Verbose, "PairCapturesToHashes for file [{0}] completed. Elapsed [{1}]", 2)]
		PairCapturesToHashesCompleted = 70013,

		[TraceEventFormat(TraceEventType.Verbose, "Populate CapturedMatches model started.", 0)]
		PopulateCapturedMatchesStarted = 70014,

		[TraceEventFormat(TraceEventType.Verbose, "Populate CapturedMatches model completed. Elapsed [{0}]", 1)]
		PopulateCapturedMatchesCompleted = 70015,

		[TraceEventFormat(TraceEventType.Verbose, "Dlp Opinion Request started.", 0)]
		DlpOpinionRequestStarted = 70016,

		[TraceEventFormat(TraceEventType.Verbose, "Dlp Opinion Request completed. Elapsed [{0}]", 1)]
		DlpOpinionRequestCompleted = 70017,

		/// <summary>
		/// Two arguments: the first goes before the elapsed milliseconds in the message.
		/// </summary>
		[TraceEventFormat(TraceEventType.Verbose, "Elapsed time since entering method to load DEM dll [{0}] [{1}] ms", 2)]
		DllLoadingCompleted = 70018,

		/// <summary>
		/// Traced by ScoreCalculatorFactory with the caught exception as its single argument.
		/// </summary>
		[TraceEventFormat(TraceEventType.Verbose, "Creation of Score calculator failed [{0}]", 1)]
		ScoreCalculatorCreationFailed = 70019,

		/// <summary>
		/// Cancelled counterpart of FileScoreCalculationCompleted, with the same two arguments.
		/// </summary>
		[TraceEventFormat(TraceEventType.Verbose, "Score calculation for file [{0}] cancelled. Elapsed [{1}]", 2)]
		FileScoreCalculationCancelled = 70020,
	}
}
