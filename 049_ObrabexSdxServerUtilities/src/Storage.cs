using System;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.Sdx.Server.Utilities
{
	/// <summary>
	/// An algorithm that can be used to retrieve a mutex. 
	/// </summary>
	public interface IStorageLockManager
	{
		/// <summary>
		/// The implementation-specific default consistency interval.
		/// </summary>
		TimeSpan Consistency { get; }

		/// <summary>
		/// Attempts to take an ownership of the lock on the given resource. The lock will be valid for the specified expiration interval unless renewed.
		/// This is a non-blocking operation; the user must inspect the <see cref="IStorageLock.IsAcquired"/> property on the result.
		/// </summary>
		/// <param name="resource">A resource identifier.</param>
		/// <param name="expiration">The lock expiration.</param>
		/// <param name="lockNamePrefix">An optional prefix of the mutex ID that can be used to control how the lock owner identifies itself.</param>
		/// <param name="cancel">A cancellation token.</param>
		/// <returns></returns>
		Task<IStorageLock> AcquireAsync(string resource, TimeSpan expiration, string lockNamePrefix, CancellationToken cancel);

		/// <summary> Deletes the lock, regardless of who owns it. </summary>
		/// <param name="resource"> The logical resource. </param>
		void ForceDelete(string resource);
	}

	/// <summary>
	/// Represents a distributed storage lock or mutex,
	/// </summary>
	public interface IStorageLock : IDisposable
	{
		/// <summary>
		/// The name of the resource protected by this lock. This is the name given at the time of acquisition, plus a suffix specific to the <see cref="IStorageLockManager"/> implementation.
		/// </summary>
		string Resource { get; }

		/// <summary>
		/// The contents of the lock, describing its owner. This is <see cref="IStorageLockManager"/>-specific.
		/// </summary>
		IStorageLockContent Content { get; }

		/// <summary>
		/// Returns a value indicating whether the lock was acquired.
		/// </summary>
		bool IsAcquired { get; }

		/// <summary>
		/// Renews the mutex.
		/// </summary>
		/// <returns> True if the lock was renewed; false if the caller is no longer the mutex owner. </returns>
		bool Renew();

		/// <summary>
		/// Gets the estimated remaining time until the lock expires.
		/// This may impose a storage call. The estimation offset is defined by <see cref="IStorageLockManager.Consistency"/>.
		/// </summary>
		TimeSpan ExpiresIn { get; }
	}

	/// <summary>
	/// The contents of an <see cref="IStorageLock"/>. This interface defines what information <see cref="IStorageLockManager"/> instances are required to provide to users without further imposing storage calls.
	/// </summary>
	public interface IStorageLockContent
	{
		/// <summary> The owner ID. This is user- or manager-specific, usually a host name, or an assembly name, or a service name.</summary>
		string OwnerId { get; }

		/// <summary> The resource name. If null, the lock isn't valid. </summary>
		string Name { get; }

		/// <summary> The time stamp of lock creation. </summary>
		DateTime CreatedUtc { get; }

		/// <summary> The expiration time stamp. This may be stale if the lock is invalid. </summary>
		DateTime ExpiresUtc { get; }

		/// <summary> The phase of the lock. This is per-client specific and can be used for additional information. </summary>
		int Phase { get; }
	}
}
