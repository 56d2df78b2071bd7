namespace Obrabex.Sdx.Server.Utilities.Storage.Balancer
{
	using System.Diagnostics;
	using Obrabex.Common.Diagnostics;

	/// <summary>
	/// Job or node error. 
	/// </summary>
	public enum BalancerEventId
	{
		/// <summary>
		/// Starting node
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "[{0}] Starting node", 1)]
		NodeStarting1 = 30600,

		/// <summary>
		/// Node running
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "[{0}] Node is running. Jobs [{1}] Items [{2}] Leases [{3}] Unassigned [{4}] Nodes [{5}] OtherNodes [{6}] ListItemsElapsed [{7}] ms", 8)]
		NodeRunning8 = 30601,

		/// <summary>
		/// Restarting node
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "[{0}] Restarting node", 1)]
		NodeRestarting1 = 30602,

		/// <summary>
		/// Node has an exception. This exception will trigger a delay before retry.
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "[{0}] Node error occurred. Attempt:[{1}]. RetryingIn [{2}] ms. Exception [{3}]", 4)]
		NodeException4 = 30603,

		/// <summary>
		/// Node shutdown has been notified
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "[{0}] Node shutdown requested", 1)]
		NodeShutdownRequested1 = 30604,

		/// <summary>
		/// When jobs are shutting down.
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "[{0}] Node shutdown initiated", 1)]
		NodeShutdownInitiated1 = 30605,

		/// <summary>
		/// Node shutdown has been completed
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "[{0}] Node shutdown completed", 1)]
		NodeShutdownCompleted1 = 30606,

		/// <summary>
		/// Job shutting down failed.
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "[{0}] Job [{1}] failed to shutdown. Item [{2}] Exception [{3}]", 4)]
		NodeJobShutdownError4 = 30607,

		/// <summary>
		/// Node registration failed
		/// </summary>
		[TraceEventFormat(TraceEventType.Warning, "[{0}] Failed to register node. Attempt: [{1}]. RetryingIn [{2}] ms. Exception: [{3}]", 4)]
		NodeFailedToRegister4 = 30608,

		/// <summary>
		/// Registration entry is no longer present
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "[{0}] Node registration disappeared unexpectedly, or has expired. Starting again.", 1)]
		NodeRegistrationGone1 = 30609,
		
		/// <summary>
		/// Registration renewed
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "[{0}] Node registration renewed. Expiration [{1}]", 2)]
		NodeRegistrationRenewed2 = 30610,

		/// <summary>
		/// Job is being cancelled
		/// </summary>
		[TraceEventFormat(TraceEventType.Verbose, "[{0}] Cancelling job [{1}] for item [{2}] as it's not required anymore, or has been aborted.", 3)]
		NodeJobCancelling3 = 30611,

		/// <summary>
		/// Failed to delete some jobs
		/// </summary>
		[TraceEventFormat(TraceEventType.Warning, "[{0}] Failed to delete currently running jobs. Count [{1}]. Exception [{2}]", 3)]
		NodeJobDeleteError3 = 30612,

		/// <summary>
		/// Successfully received lease(s)
		/// </summary>
		[TraceEventFormat(TraceEventType.Verbose, "[{0}] Successfully obtained leases [{1}] for items [{2}]. Count [{3}]", 4)]
		NodeLeaseSuccess4 = 30613,

		/// <summary>
		/// Cancelling a lease
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "[{0}] Cancelling lease [{1}]", 2)]
		NodeLeaseCancelling2 = 30614,

		/// <summary>
		/// Asking a node to abort a lease
		/// </summary>
		[TraceEventFormat(TraceEventType.Verbose, "[{0}] Asking node [{1}] to abort lease [{2}] for item [{3}]", 4)]
		NodeRequestToAbort4 = 30615,

		/// <summary>
		/// Deleting abandoned lease(s)
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "[{0}] Deleting completed, temporary and abandoned leases. Count [{1}]", 2)]
		NodeDeletingAbandonedLeases2 = 30616,

		/// <summary>
		/// Failed to delete lease(s)
		/// </summary>
		[TraceEventFormat(TraceEventType.Warning, "[{0}] Failed to delete leases. Count [{1}]. Exception [{2}]", 3)]
		NodeFailedToDeleteAbandonedLeases3 = 30617,

		/// <summary>
		/// Deleting job leases. The job lease has gone - probably completed successfully.
		/// </summary>
		[TraceEventFormat(TraceEventType.Verbose, "[{0}] Deleting job leases. Count [{1}]", 2)]
		NodeDeletingJobLeases2 = 30618,

		/// <summary>
		/// Failed to delete lease(s). The job lease may still therefore be there - probably completed successfully.
		/// </summary>
		[TraceEventFormat(TraceEventType.Warning, "[{0}] Failed to delete job leases. Count [{1}]. Exception [{2}]", 3)]
		NodeFailedToDeleteJobLeases3 = 30619,
		
		/// <summary>
		/// Lease has gone.
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "[{0}/{1}] Lease gone. Reason [{2}]. Exiting.", 3)]
		JobGone3 = 30620,

		/// <summary>
		/// Extending lease that is still valid
		/// </summary>
		[TraceEventFormat(TraceEventType.Verbose, "[{0}/{1}] Extending lease [{2}] until [{3}]...", 4)]
		JobExtending4 = 30621,

		/// <summary>
		/// Extended lease
		/// </summary>
		[TraceEventFormat(TraceEventType.Verbose, "[{0}/{1}] Lease extended. New lease [{2}] until [{3}].", 4)]
		JobExtended4 = 30622,

		/// <summary>
		/// Job has an exception. This exception will trigger abort of the job
		/// </summary>
		[TraceEventFormat(TraceEventType.Warning, "[{0}/{1}] Job execution failed. Exception [{2}]", 3)]
		JobError3 = 30623,

		/// <summary>
		/// Job got completed.
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "[{0}/{1}] Job terminated. WorkStatus [{2}]", 3)]
		JobDone3 = 30624,

		/// <summary>
		/// When jobs are shutting down.
		/// </summary>
		[TraceEventFormat(TraceEventType.Warning, "[{0}] Failed to abandon jobs. Count [{1}]", 2)]
		NodeJobShutdownError2 = 30625,

		/// <summary>
		/// Extension failed..
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "[{0}/{1}] Lease extension failed. Attempt:[{2}]. RetryingIn [{3}] ms. Exception [{4}]", 5)]
		JobLeaseExtensionException5 = 30626,
		
		/// <summary>
		/// Deleting abandoned lease(s)
		/// </summary>
		[TraceEventFormat(TraceEventType.Stop, "[{0}] Deleting lease [{1}] Reason [{2}] Expiration [{3}]", 4)]
		NodeDeletingAbandonedLeaseDetailed4 = 30627,

		/// <summary>
		/// Listing jobs takes longer than expected:
		/// </summary>
		[TraceEventFormat(TraceEventType.Information, "[{0}] Listing jobs takes longer than expected. Elapsed [{1}] ms so far", 2)]
		NodeListingJobsTooLong2 = 30628,
	}
}
