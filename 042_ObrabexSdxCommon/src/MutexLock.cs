using System;
using System.Threading;

namespace Obrabex.Sdx.Common
{
    /// <summary>
    /// A named mutex that is created lazily on the first Enter. Leave must follow a successful
    /// Enter on the same thread. ReleaseMutex throws when the thread does not own the mutex.
    /// </summary>
    public class MutexLock : IDisposable
    {
        private bool _disposed;
        private Mutex _mutex;
        private readonly string _mutexName;

        public MutexLock(string mutexName)
        {
            _mutexName = mutexName;
        }

        /// <summary>
        /// Enters the mutex with an infinite wait.
        /// </summary>
        /// <returns></returns>
        public bool Enter()
        {
            // TimeSpan.FromMilliseconds(-1) is the -1 ms value that WaitOne treats as an infinite
            // wait.
            return Enter(-1);
        }

        /// <summary>
        /// Enters the mutex, blocking for the specified time.
        /// </summary>
        /// <remarks>If the mutex is entered, remember to <see cref="Leave"/> once finished.</remarks>
        /// <param name="timeout">The blocking timeout (milliseconds).</param>
        /// <returns></returns>
        public bool Enter(double timeout)
        {
            return Enter(TimeSpan.FromMilliseconds(timeout));
        }

        /// <summary>
        /// Enters the mutex, blocking for the specified time.
        /// </summary>
        /// <remarks>If the mutex is entered, remember to <see cref="Leave"/> once finished.</remarks>
        /// <param name="timeout">The blocking timeout.</param>
        /// <returns></returns>
        public bool Enter(TimeSpan timeout)
        {
            CreateMutex();

            // Returns false on timeout. WaitOne throws AbandonedMutexException when the previous
            // owner ended without releasing.
            return _mutex.WaitOne(timeout, false);
        }

        /// <summary>
        /// Signals other threads that the mutex is no longer locked in this thread.
        /// </summary>
        public void Leave()
        {
            _mutex.ReleaseMutex();
        }

        private void CreateMutex()
        {
            if (_mutex == null)
            {
                _mutex = new Mutex(false, _mutexName);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && (_mutex != null))
                {
                    _mutex.Close();
                    _mutex = null;
                }
            }

            _disposed = true;
        }

        #endregion
    }
}
