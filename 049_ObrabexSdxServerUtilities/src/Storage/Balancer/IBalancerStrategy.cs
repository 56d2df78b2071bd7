namespace Obrabex.Sdx.Server.Utilities.Storage.Balancer
{
	using System.Collections.Generic;
	using System.Threading;
	using System.Threading.Tasks;
	
	/// <summary>
	/// Strategy for balancing - interface.
	/// </summary>
	/// <typeparam name="K">Key type</typeparam>
	/// <typeparam name="V">Value</typeparam>
	public interface IBalancerStrategy<K, V>
		where K : class
		where V : class
	{
		/// <summary>
		/// List of items that must have a job set up. This is the difference between items that need a job 
		/// and the leases that have been already assigned.
		/// </summary>
		/// <param name="cancellationToken">The cancelation.</param>
		/// <returns>List of unassigned items in a random order.</returns>
		Task<List<K>> PickUnassignedAsync(CancellationToken cancellationToken);

		/// <summary>
		/// List of leases that must be cancelled. This is the reverse of the unassigned items and the leases.
		/// </summary>
		/// <param name="cancellationToken">The cancelation.</param>
		/// <returns>List of leases that have to cancelled or aborted due to orphaning or parent cancellation.</returns>
		Task<List<BalancerLease<K>>> PickToCancelAsync(CancellationToken cancellationToken);
	}
}
