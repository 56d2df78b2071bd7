/*
 * Describes distributed locks on resources. A manager acquires a lock from a resource description
 * that gives a lock name, a resource id and an expiration. It can also find locks for several
 * resources in one call, force-delete the lock on a resource id, and clean up locks by expiry. A
 * lock reports its state, time left, owner metadata and manager, can be renewed, and is
 * disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Obrabex.Sdx.Server.Utilities.Locks
{
	public interface IDistributedLock : IDisposable
	{
		string ResourceId { get; }
		IDistributedLockMetadata Metadata { get; }

		bool IsAcquired { get; }
		/// <summary>
		/// The period is optional and defaults to null; the bool reports whether the renewal
		/// succeeded.
		/// </summary>
		bool Renew(TimeSpan? period = null);
		TimeSpan ExpiresIn { get; }

		IDistributedLockManager LockManager { get; }
	}

	public interface IDistributedLockResource
	{
		string LockName { get; }
		string ResourceId { get; }
		TimeSpan Expiration { get; }
	}

	public interface IDistributedLockManager
	{
		TimeSpan Consistency { get; }
		DateTime NowUtc { get; }

		Task<IDistributedLock> AcquireAsync(IDistributedLockResource resource, System.Threading.CancellationToken cancel);
		/// <summary>
		/// The result dictionary is keyed by the requested resource descriptions.
		/// </summary>
		Task<System.Collections.Generic.IDictionary<IDistributedLockResource, IDistributedLock>> FindAsync(IEnumerable<IDistributedLockResource> resource, System.Threading.CancellationToken cancel);
		Task ForceDeleteAsync(string resourceId);
		/// <summary>
		/// Returns a nullable count.
		/// </summary>
		Task<int?> CleanupAsync(DateTime? expiration, System.Threading.CancellationToken cancel);
	}

	public interface IDistributedLockMetadata
	{
		string OwnerId { get; }
		string Name { get; }
		DateTime? CreatedUtc { get; }
		DateTime ExpiresUtc { get; }
	}
}
