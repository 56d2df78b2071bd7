namespace Obrabex.Sdx.Server.Utilities.Storage.Balancer
{
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Xml.Linq;

	/// <summary>
	/// Environment information and helpers for running the balancer
	/// </summary>
	/// <typeparam name="K">Key type</typeparam>
	/// <typeparam name="V">Value type</typeparam>
	public interface IBalancerEnvironment<K, V>
		where K : class
		where V : class
	{
		/// <summary>
		/// Lists the leases
		/// </summary>
		/// <param name="cancellation">The cancellation.</param>
		Task<BalancerLease<K>[]> ListLeasesAsync(CancellationToken cancellation);

		/// <summary>
		/// Gets a lease and returns null if it's not found.
		/// </summary>
		/// <param name="lease">Lease to get.</param>
		/// <param name="cancellation">Cancellation token</param>
		Task<BalancerLease<K>> GetLeaseAsync(BalancerLease<K> lease, CancellationToken cancellation);

		/// <summary>
		/// Create a lease pending the process to start. The "create" would typically set the expiration so the calling instance can decide
		/// what to do with timing.
		/// </summary>
		/// <param name="nodeId">Id of the node.</param>
		/// <param name="itemValue">The item that I'm processing.</param>
		/// <param name="status">Lease status.</param>
		/// <param name="leasePeriod">The lease period</param>
		/// <param name="cancellation">The cancellation.</param>
		Task<BalancerLease<K>> CreateLeaseAsync(string nodeId, V itemValue, XElement status, TimeSpan leasePeriod, CancellationToken cancellation);

		/// <summary>
		/// Deletes completed, terminally failed or abandoned leases.
		/// </summary>
		/// <param name="leases">Leases to delete.</param>
		/// <param name="cancellation">The cancellation.</param>
		Task<int> DeleteLeasesAsync(ICollection<BalancerLease<K>> leases, CancellationToken cancellation);

		/// <summary>
		/// Asks a node to abort a lease. Could be either due to orphaned lease no longer needed, or to abort a job. The abort
		/// will depend on the span of the lease, so if the lease is no longer its root, but is a child of that root, then the root
		/// should look at its metadata to kill all its children.
		/// </summary>
		/// <param name="lease">Lease to abort.</param>
		/// <param name="cancellation">The cancellation.</param>
		Task RequestLeaseAbortAsync(BalancerLease<K> lease, CancellationToken cancellation);

		/// <summary>
		/// Extends the lease by "LeasePeriod" into the future. If the lease went missing this
		/// should return null to indicate that the job should no longer be worked on,
		/// but should tell the job that it's gone.
		/// </summary>
		/// <param name="lease">The lease to extend.</param>
		/// <param name="expirationUtc">New expiration time.</param>
		/// <param name="status">Status if we want to update one.</param>
		/// <param name="cancellation">Cancellation</param>
		Task<BalancerLease<K>> ExtendExpirationAsync(BalancerLease<K> lease, DateTime expirationUtc, XElement status, CancellationToken cancellation);

		/// <summary>
		/// Gets the current time
		/// </summary>
		DateTime NowUtc { get; }

		/// <summary>
		/// Reason that the prevents an indefinitely spinning implementation implementing a delay somehow. Between loop delay.
		/// </summary>
		/// <param name="reason">Reason why we are delaying</param>
		/// <param name="period">Delay period</param>
		/// <param name="cancellation">The cancellation.</param>
		Task DelayAsync(BalancerDelayReason reason, TimeSpan period, CancellationToken cancellation);

		/// <summary>
		/// Comparer for object references
		/// </summary>
		IEqualityComparer<K> Comparer { get; }

		/// <summary>
		/// Provides the ability to handle an exception that bubbles during the balancer process
		/// We generally porovide this when there is uncertainty, such as registration exceptions,
		/// or runtime. If more information is needed to make a decision for unhanded cases we return
		/// BalancerExceptionAction.Throw
		/// </summary>
		/// <param name="reason">Reason that the exception was raised during balancing</param>
		/// <param name="attemptNo">Retry attempts made so far.</param>
		/// <param name="exception">The exception that occured</param>
		BalancerExceptionAction TryHandleException(BalancerExceptionReason reason, int attemptNo, Exception exception);

		/// <summary>
		/// Returns the status to be passed to the jobs from the node
		/// </summary>
		XElement GetNodeStatus();

		/// <summary>
		/// Generates a random number
		/// </summary>
		/// <param name="from">Generate an integer number that is bigger than or equal to this number.</param>
		/// <param name="to">Generate an integer number that is smaller than this number.</param>
		int NextRandom(int from, int to);
	}
}
