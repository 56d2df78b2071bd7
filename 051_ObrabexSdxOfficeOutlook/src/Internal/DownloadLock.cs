/*
 * Tracks which string ids are currently claimed so callers can mark an item as busy and check it.
 * Every read and change runs under one private monitor, so concurrent threads see one consistent
 * set.
 */
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal sealed class DownloadLock
    {
        public bool AnyLocked()
        {
            lock (_lock)
            {
                return _lockedItems.Any();
            }
        }

        public bool IsLocked(string id)
        {
            lock (_lock)
            {
                return _lockedItems.Contains(id);
            }
        }

        /// <summary>
        /// Claims the id only if nobody holds it. A second claim of the same id returns false, so
        /// the list never holds duplicates.
        /// </summary>
        public bool AcquireLock(string id)
        {
            lock (_lock)
            {
                if (!_lockedItems.Contains(id))
                {
                    _lockedItems.Add(id);
                    return true;
                }
            }

            return false;
        }

        public void ReleaseLock(string id)
        {
            lock (_lock)
            {
                // Releasing an id that is not held does nothing.
                if (_lockedItems.Contains(id))
                {
                    _lockedItems.Remove(id);
                }
            }
        }

        private readonly object _lock = new object();
        private readonly List<string> _lockedItems = new List<string>();
    }
}
