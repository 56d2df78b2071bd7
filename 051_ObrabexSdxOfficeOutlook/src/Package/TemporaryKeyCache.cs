/*
 * Holds keys in memory and prunes them on a timer. The first sweep runs five minutes after
 * construction and then one runs every minute, removing each key whose IsValid is false.
 */
using System;
using System.Threading;
using Obrabex.Libraries.SessionTasks;

namespace Obrabex.Sdx.Office.Outlook.Package
{
    public sealed class TemporaryKeyCache
    {
        private Timer _timer;
        private readonly KeyCollection _keys = new KeyCollection();

        public TemporaryKeyCache()
        {
            _timer = new Timer(TimerCallback, null, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(1));
        }

        private void TimerCallback(object state)
        {
            // Iterates over a snapshot so that removals don't change the collection being
            // enumerated.
            foreach (CachedKey key in _keys.ToArray())
            {
                if (!key.IsValid)
                {
                    _keys.Remove(key);
                }
            }
        }

        public KeyCollection Keys => _keys;
    }
}
