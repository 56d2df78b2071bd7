/*
 * Stores one XML element per stream id as a ".sstate" file in a configured directory, keeping the
 * previous version as ".bak" and falling back to it on load. Writable instances take a LockFile on
 * the directory and prefix in the constructor. Construction fails if another instance already
 * holds that lock, so only one writer uses a directory and prefix at a time. Read-only instances
 * can Load and poll HasChangedFrom, while Save and Clear need the writable mode.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using System.Xml.Linq;
using Obrabex.Sdx.Server.Utilities.Config;

namespace Obrabex.Sdx.Server.Utilities
{
    public class StatePersistenceBase : IStatePersistence, IDisposable
    {
        private readonly string _directory;
        private readonly string _prefix;
        private readonly LockFile _lockFile;
        private readonly bool _writable;

        public StatePersistenceBase(StatePersistenceElement persistence, bool writable, string prefixOverride = null)
        {
            _directory = Environment.ExpandEnvironmentVariables(persistence.Directory);

            // An empty configured directory falls back to a fixed folder under the common
            // application data path.
            if (_directory.IsNullOrEmpty())
            {
                _directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Obrabex\LogForward");
            }

            _prefix = persistence.NamePrefix;
            
            if (prefixOverride != null)
            {
                _prefix = prefixOverride;
            }
            else if (_prefix == "*")
            {
                // A prefix of "*" becomes eight hex digits of the stable hash of the uppercased
                // configuration file name plus "-". Each configuration file then gets its own set
                // of state files in a shared directory.
                _prefix = (Path.GetFileName(persistence.ElementInformation.Source).ToUpperInvariant().GetStableHashCode()).ToString("X8") + "-";
            }

            FileSystemHelper.CreateDirectory(_directory);

            _writable = writable;

            if (writable)
            {
                // LockFile appends ".lock", so a prefix of "AB12CD34-" gives "AB12CD34--lock.lock"
                // in the state directory.
                _lockFile = new LockFile(Path.Combine(_directory, _prefix + "-lock"));

                if (!_lockFile.IsLockAcquired)
                {
                    throw new InvalidOperationException(string.Format("Another process using state directory '{0}' is already running.", _directory));
                }
            }
        }

        public override string ToString()
        {
            return _directory + (_prefix.IsNullOrEmpty() ? null : " (with prefix '" + _prefix + "')");
        }

        /// <summary>
        /// Any load error reports no change. If the file is gone but previousState is set,
        /// previousState is cleared and the result is true. If previousState was null, it takes the
        /// loaded value and the comparison then finds no change. Otherwise the XML text is
        /// compared, and previousState is left unchanged even when they differ.
        /// </summary>
        public bool HasChangedFrom(string streamId, ref XElement previousState)
        {
            XElement ns = null;

            try
            {
                ns = Load(streamId);
            }
            catch
            {
                return false;
            }

            if (ns == null &&
                previousState != null)
            {
                previousState = null;
                return true; // was cleared
            }

            if (previousState == null)
            {
                previousState = ns;
            }

            if (ns != null &&
                previousState.ToString() != ns.ToString())
            {
                return true; // content changed
            }

            return false; // no change
        }

        public XElement Load(string streamId)
        {
            var filename = Path.Combine(_directory, _prefix + streamId.SecureFilename() + @".sstate");

            try
            {
                var bakFilename = filename + ".bak";

                // The main file is tried first and then the backup. A file that fails to parse is
                // skipped silently, and null means neither file could be loaded.
                foreach (var f in new[] { filename, bakFilename })
                {
                    if (FileSystemHelper.Exists(f))
                    {
                        try
                        {
                            return XElement.Load(f);
                        }
                        catch
                        {}
                    }
                }

                return null;
            }
            catch (Exception e)
            {
                LogError(false, streamId, filename, e);
                throw;
            }
        }

        public void Save(string streamId, XElement state)
        {
            if (!_writable)
            {
                throw new InvalidOperationException("State is read only");
            }

            var filename = Path.Combine(_directory, _prefix + streamId.SecureFilename() + @".sstate");

            // Saving null is treated as clearing the stream, which removes both files.
            if (state == null)
            {
                Clear(streamId);
                return;
            }

            try
            {
                Directory.CreateDirectory(_directory);

                if (FileSystemHelper.Exists(filename))
                {
                    try
                    {
                        // The current file is copied to ".bak" before the truncating write below.
                        // If the write is cut short, Load can still fall back to the last complete
                        // state. A failed copy does not stop the save.
                        FileSystemHelper.Copy(filename, filename + ".bak", true);
                    }
                    catch
                    {}
                }

                using (var fs = new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.Read, 4096))
                {
                    state.Save(fs);
                }
            }
            catch (Exception e)
            {
                LogError(true, streamId, filename, e);
                throw;
            }
        }

        public void Clear(string streamId)
        {
            if (!_writable)
            {
                throw new InvalidOperationException("State is read only");
            }

            Directory.CreateDirectory(_directory);

            // Both the main file and its backup are deleted; otherwise Load would bring the state
            // back from ".bak".
            var filename = Path.Combine(_directory, _prefix + streamId.SecureFilename() + @".sstate");
            var bakFilename = filename + ".bak";

            FileSystemHelper.Delete(filename);
            FileSystemHelper.Delete(bakFilename);
        }

        public void Grant(SecurityIdentifier sid)
        {
            var p = new Process
            {
                StartInfo = { FileName = Path.Combine(Environment.SystemDirectory, "icacls.exe") }
            };

            // Grants the SID generic read, write and execute plus delete-child on the directory.
            // The grant is inherited by files and subfolders and applied recursively to existing
            // content.
            p.StartInfo.Arguments = _directory.QuoteArg() + " /grant *" + sid + ":(OI)(CI)(GR,GW,GE,DC) /T";
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.UseShellExecute = false;

            using (p)
            {
                p.Start();
                // Standard output is read to the end before waiting, so the child cannot block on
                // a full output pipe while this process waits for it to exit.
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
        }

        /// <summary>
        /// Hook for subclasses with no default behaviour: save is true for write failures and false
        /// for load failures, and the caller rethrows afterwards.
        /// </summary>
        public virtual void LogError(bool save, string key, string filename, Exception exception)
        {}

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~StatePersistenceBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposing the lock file lets another writer use the directory and prefix; errors from it
        /// are ignored.
        /// </summary>
        protected virtual void Dispose(bool dispose)
        {
            if (_lockFile != null)
            {
                try
                {
                    _lockFile.Dispose();
                }
                catch
                {}
            }
        }
    }
}
