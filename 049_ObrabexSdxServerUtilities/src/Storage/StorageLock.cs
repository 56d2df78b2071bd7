/*
 * Wraps one lock taken through a storage lock manager, holding its resource id, stored content and
 * an acquired flag, and hands renewal, unlocking and expiry lookup to that manager. Dispose
 * unlocks and then drops the manager reference, so Renew, ExpiresIn or IsAcquired called
 * afterwards can throw NullReferenceException.
 */
using System;

using Obrabex.Sdx.Server.Utilities.Locks;

namespace Obrabex.Sdx.Server.Utilities.Storage
{
    public class StorageLock : IDistributedLock
    {
        private StorageLockManager _manager;
		StorageLockContent _content;
		bool _isAcquired;

        public string ResourceId { get; }
		IDistributedLockMetadata IDistributedLock.Metadata => _content;
        public StorageLockContent Content => _content;

        public StorageLock(StorageLockManager manager, string resourceId, bool isAcquired, StorageLockContent content)
        {
			_isAcquired = isAcquired;
            _manager = manager;
            ResourceId = resourceId;
            _content = content;
        }

        public bool IsAcquired
        {
            get
            {
                // All three must hold: with the flag set but the manager reporting zero time left,
                // the result is false.
                return Content != null && _isAcquired && ExpiresIn > TimeSpan.Zero;
            }
        }

        public void Dispose()
        {
            if (Content != null)
            {
                _manager.Unlock(this);
            }
            _manager = null;
        }

        public bool Renew(TimeSpan? period)
        {
            if (period.HasValue && period < TimeSpan.Zero)
                throw new ArgumentOutOfRangeException(nameof(period));

            // Once a renewal fails the flag stays false, so later calls skip the manager and never
            // revive the lock.
            if (_isAcquired && !_manager.Renew(this, period))
                _isAcquired = false;

            return IsAcquired;
        }

        public TimeSpan ExpiresIn
        {
            get
            {
                if (_content != null)
                    return _manager.ExpiresIn(Content);
                else
                    return TimeSpan.Zero;
            }
        }

        public IDistributedLockManager LockManager => _manager;

        /// <summary>
        /// Swapping in null content makes IsAcquired false and makes Dispose skip unlocking.
        /// </summary>
        public void SetContent(StorageLockContent content)
        {
            _content = content;
        }

        public override string ToString()
        {
            return $"Lock({ResourceId},{IsAcquired},exp:{_content?.ExpiresUtc})";
        }
    }
}
