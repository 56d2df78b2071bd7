/*
 * Keeps a per-key file cache in one directory. Each file holds a DPAPI-protected blob for the
 * current Windows user: eight bytes of expiry from DateTime.ToBinary, then the serializer's output
 * for the data. WriteItem builds that blob and readfromCache reverses it. ReadItem, WriteItem and
 * GetAllKeys treat expired entries as absent, and a timer calls Cleanup every 30 seconds to delete
 * expired files. _lock serializes ReadItem and WriteItem, while the other members read and delete
 * files without it. Dispose stops the timer and leaves the files on disk.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Contains ClientCache utility methods.
    /// </summary>
    /// <typeparam name="T"><see cref="T"/> type.</typeparam>
    internal sealed class ClientCache<T> : IDisposable where T : class
    {
        /// <summary>
        /// Held by ReadItem and WriteItem so that a read cannot see a file that a concurrent write
        /// has only partly created.
        /// </summary>
        private readonly object _lock = new object();
        /// <summary>
        /// Calls Cleanup on a thread-pool thread, first after 30 seconds and then every 30 seconds,
        /// until Dispose disposes it.
        /// </summary>
        private readonly Timer _cleanupTimer;
        private readonly string _path;
        private readonly ICacheSerializer<T> _serializer;

        /// <summary>
        /// Uses XML serialization for the data, so T must be serializable by XmlSerializer.
        /// </summary>
        public ClientCache(string path) : this(path, new XmlCacheSerializer<T>())
        {
        }

        public ClientCache(string path, ICacheSerializer<T> serializer)
        {
            _path = path;
            // The timer starts at construction, so Cleanup may run before the directory exists;
            // its catch absorbs the DirectoryNotFoundException that results.
            _cleanupTimer = new Timer(Cleanup, null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
            _serializer = serializer;
        }

        public void Dispose()
        {
            dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns null for a missing, undecryptable or expired key and deletes the file in the
        /// last two cases; for a missing key the delete finds nothing. Any other failure, such as a
        /// serializer error, is rethrown wrapped in a new exception.
        /// </summary>
        public T ReadItem(string key)
        {
            try
            {
                lock (_lock)
                {
                    CacheItem<T> cacheItem = readfromCache(key);
                    if ((cacheItem != null) && cacheItem.IsActive)
                    {
                        return cacheItem.Data;
                    }

                    removeFromCache(key);
                    return null;
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to get item from cache", ex);
            }
        }

        /// <summary>
        /// With overwrite false, an unexpired entry under the same key makes the call fail with a
        /// wrapped exception, while an expired one is replaced. Expiry is measured from the moment
        /// of writing: a ttl of ten minutes keeps IsActive true until ten minutes after this call.
        /// </summary>
        public void WriteItem(string key, T data, TimeSpan ttl, bool overwrite = false)
        {
            try
            {
                lock (_lock)
                {
                    // Created on each write so a fresh cache path needs no setup; the call does
                    // nothing if the directory already exists.
                    Directory.CreateDirectory(_path);

                    CacheItem<T> cacheItem = readfromCache(key);
                    if (!overwrite && (cacheItem?.IsActive == true))
                    {
                        throw new Exception("Item with key already exists");
                    }

                    // The key becomes the file name directly, so it must be a valid file name.
                    using (FileStream stream = File.Create(Path.Combine(_path, key)))
                    {
                        using (MemoryStream mem = new MemoryStream())
                        {
                            // This layout must match readfromCache, which reads back exactly
                            // sizeof(long) bytes before handing the rest of the stream to the
                            // serializer.
                            byte[] expiry = BitConverter.GetBytes((DateTime.UtcNow + ttl).ToBinary());
                            mem.Write(expiry, 0, expiry.Length);

                            _serializer.Serialize(mem, data);

                            // Protected with no extra entropy in CurrentUser scope, so only the
                            // same Windows user can unprotect the file.
                            byte[] protectedBlob = ProtectedData.Protect(mem.ToArray(), null, DataProtectionScope.CurrentUser);
                            stream.Write(protectedBlob, 0, protectedBlob.Length);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to write item to cache", ex);
            }
        }

        public void RemoveItem(string key)
        {
            removeFromCache(key);
        }

        /// <summary>
        /// Returns the file names of unexpired entries and deletes expired ones along the way. A
        /// null item, as for a file that failed to decrypt and was deleted in readfromCache, does
        /// not count as inactive, so its name is still added.
        /// </summary>
        public string[] GetAllKeys()
        {
            Directory.CreateDirectory(_path);

            var keys = new System.Collections.Generic.List<string>();

            foreach (var file in Directory.GetFiles(_path))
            {
                // The full path is passed as the key. Path.Combine returns an absolute second
                // argument unchanged, so readfromCache opens the same file.
                var cacheItem = readfromCache(file);

                if (cacheItem?.IsActive == false)
                {
                    removeFromCache(file);
                    continue;
                }

                keys.Add(Path.GetFileName(file));
            }

            return keys.ToArray();
        }

        /// <summary>
        /// Reads the whole file into memory, unprotects it and splits it into the expiry and the
        /// deserialized data. Returns null when the file does not exist. A CryptographicException,
        /// as from a corrupt file or one written by another user, deletes the file and also yields
        /// null; other exceptions reach the caller.
        /// </summary>
        private CacheItem<T> readfromCache(string key)
        {
            var fileNmae = Path.Combine(_path, key);
            if (File.Exists(fileNmae))
            {
                try
                {
                    using (var stream = File.OpenRead(fileNmae))
                    {
                        using (var mem = new MemoryStream())
                        {
                            int read = 0;
                            byte[] buff = new byte[4096];
                            while ((read = stream.Read(buff, 0, buff.Length)) > 0)
                            {
                                mem.Write(buff, 0, read);
                            }

                            // Decrypt
                            using (MemoryStream memory = new MemoryStream(ProtectedData.Unprotect(mem.ToArray(), null, DataProtectionScope.CurrentUser)))
                            {
                                memory.Seek(0, SeekOrigin.Begin);

                                byte[] expiry = new byte[sizeof(long)];
                                memory.Read(expiry, 0, expiry.Length);

                                return new CacheItem<T> 
                                {
                                    ExpiryUtc = DateTime.FromBinary(BitConverter.ToInt64(expiry, 0)),
                                    Data = _serializer.Deserialize(memory)
                                };
                            }
                        }
                    }
                }
                catch (CryptographicException)
                {
                    File.Delete(fileNmae);
                }
            }

            return null;
        }

        /// <summary>
        /// Deletes the entry file and ignores any failure; File.Delete does not throw for a file
        /// that does not exist.
        /// </summary>
        private void removeFromCache(string key)
        {
            try
            {
                File.Delete(Path.Combine(_path, key));
            }
            catch { }
        }

        /// <summary>
        /// Runs on the timer thread. Any exception, including one from a missing directory, ends
        /// this pass silently, and the next tick tries again.
        /// </summary>
        private void Cleanup(object state)
        {
            try
            {
                foreach (var file in Directory.GetFiles(_path))
                {
                    var cacheItem = readfromCache(file);

                    if (cacheItem?.IsActive == false)
                    {
                        removeFromCache(file);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void dispose(bool disposing)
        {
            if (disposing)
            {
                _cleanupTimer.Dispose();
            }
        }
    }
}
