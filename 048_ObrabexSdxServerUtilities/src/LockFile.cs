/*
 * Provides a single-owner lock keyed on a base file name, held either by an open ".lock" file or
 * by a named system-wide semaphore. The constructor tries the lock once without waiting, and
 * IsLockAcquired reports the result. IsLikelyLocked only looks for the same file or semaphore,
 * without taking it. Dispose releases the semaphore or closes the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace Obrabex.Sdx.Server.Utilities
{
    public class LockFile : IDisposable
    {
        private bool _lockHeld;
        private FileStream _fs;
        private Semaphore _semaphore;
        /// <summary>
        /// Process id and main module path as UTF-8 text, written into the lock file so that
        /// someone reading it can see which process holds it.
        /// </summary>
        private readonly byte[] _procId;

        public LockFile(string baseFilename)
            : this(baseFilename, LockFileMode.Auto)
        {}

        /// <summary>
        /// The file check tests only whether the ".lock" file exists, and I/O or access errors
        /// count as unlocked. Any other mode looks for the named semaphore.
        /// </summary>
        public static bool IsLikelyLocked(string baseFilename, LockFileMode mode)
        {
            if (mode == LockFileMode.File)
            {
                var filename = baseFilename + ".lock";

                try
                {
                    return FileSystemHelper.Exists(filename);
                }
                catch (IOException)
                {}
                catch (UnauthorizedAccessException)
                {}

                return false;
            }
            else
            {
                var fullpath = Path.GetFullPath(baseFilename).ToUpperInvariant();
                // Built the same way as in the constructor, so both find the same semaphore: the
                // uppercased full path gives a case-insensitive identity, and the plain file name
                // keeps the name readable.
                var semaphoreName = @"Global\LockFile_" + fullpath.HashAsGuid() + @"_" + Path.GetFileName(fullpath);

                try
                {
                    using (Semaphore.OpenExisting(semaphoreName))
                    {
                        return true;
                    }
                }
                catch (WaitHandleCannotBeOpenedException)
                {}
                catch (IOException)
                {}
                catch (UnauthorizedAccessException)
                {}

                return false;
            }
        }

        public LockFile(string baseFilename, LockFileMode mode)
        {
            // Auto is resolved to the file lock, so the semaphore branch runs only when Semaphore
            // is passed explicitly.
            if (mode == LockFileMode.Auto) mode = LockFileMode.File;

            if (mode == LockFileMode.File)
            {
                var filename = baseFilename + ".lock";

                try
                {
                    FileSystemHelper.CheckFile(filename);

                    // Write access with FileShare.Read makes a second writer's open fail with
                    // IOException while this stream is open. That failure is caught below and
                    // leaves _lockHeld false. DeleteOnClose removes the file when Dispose closes
                    // the stream.
                    _fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read, 1024, FileOptions.DeleteOnClose);

                    if (_procId == null)
                    {
                        using (var p = Process.GetCurrentProcess())
                        {
                            _procId = Encoding.UTF8.GetBytes(string.Format("{0} {1}", p.Id, p.MainModule?.FileName));
                        }
                    }

                    _fs.Write(_procId, 0, _procId.Length);
                    _fs.Flush();

                    _lockHeld = true;
                }
                catch (IOException)
                {}
                catch (UnauthorizedAccessException)
                {}

                return;
            }

            var ss = new SemaphoreSecurity();
            // Full control for the world SID lets processes under other accounts open the same
            // Global semaphore.
            var sid = new SecurityIdentifier(WellKnownSidType.WorldSid, null);

            ss.AddAccessRule(new SemaphoreAccessRule(sid, SemaphoreRights.FullControl, AccessControlType.Allow));

            var fullpath = Path.GetFullPath(baseFilename).ToUpperInvariant();
            var semaphoreName = @"Global\LockFile_" + fullpath.HashAsGuid() + @"_" + Path.GetFileName(fullpath);
            bool createdNew;
            // A count of 1 with a maximum of 1 makes the semaphore a mutual exclusion for
            // whichever process takes the single slot.
            _semaphore = new Semaphore(1, 1, semaphoreName, out createdNew, ss);

            try
            {
                // A zero timeout makes this a single non-blocking try. If the slot is taken, the
                // handle is disposed in the finally block so that a failed lock holds nothing.
                _lockHeld = _semaphore.WaitOne(0, false);
            }
            finally
            {
                if (!_lockHeld)
                {
                    _semaphore.Dispose();
                    _semaphore = null;
                }
            }
        }

        public LockFile(FileInfo fi)
            : this(fi.FullName)
        {}

        public LockFile(FileInfo fi, LockFileMode mode)
            : this(fi.FullName, mode)
        {}

        public bool IsLockAcquired
        {
            get
            {
                return _lockHeld;
            }
        }

        ~LockFile()
        {
            Dispose(false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The slot is released only if this instance took it. Closing the stream deletes the lock
        /// file. Errors in either step are swallowed so that disposal never throws.
        /// </summary>
        protected virtual void Dispose(bool dispose)
        {
            try
            {
                if (_semaphore != null)
                {
                    if (_lockHeld)
                    {
                        _semaphore.Release();
                    }

                    _semaphore.Dispose();
                    _semaphore = null;
                    _lockHeld = false;
                }
            }
            catch {}

            try
            {
                if (_fs != null)
                {
                    _fs.Close();
                    _fs = null;
                }
            }
            catch {}
        }

        #endregion
    }
}
