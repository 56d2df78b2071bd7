/*
 * Stores typed items as XML files at paths the client configuration builds from host, user and
 * item name, optionally passed through a SecretStream. Read, Write and Delete each run inside
 * GuardedFileAccess, which holds a machine-wide named mutex for the item so processes take turns
 * on it. Writes go through CacheStorageStream.Create, which writes a ".tmp" sibling that replaces
 * the stored file on dispose, while reads open the stored file directly. Failures are traced and
 * turned into a default instance or false instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Obrabex.Common.Crypto;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.MachineEnvironments.ErrorCodes;

namespace Obrabex.Libraries.MachineEnvironments.Cache
{
    public sealed class CacheStorage : ICacheStorage
    {
        private readonly ICacheStreamFactory _factory;
        private readonly IEsiServerConfiguration _serverConfiguration;
        private readonly ITraceSource<TraceCodes> _trace;

        /// <summary>
        /// Must match the suffix CacheStorageStream adds for in-progress writes, so ListFiles skips
        /// those files; the Equals comparison is case-sensitive.
        /// </summary>
        private readonly string TempExtension = ".tmp";

        public string EsiHost => _serverConfiguration.EsiHost;
        public IClientConfiguration Configuration { get; }
        /// <summary>
        /// Subfolder created under the user's stored path before each open; with the empty default,
        /// Path.Combine returns that path itself.
        /// </summary>
        public string TargetFolder { get; set; } = string.Empty;
        public string AlternativeFolder { get; set; } = string.Empty;

        public CacheStorage(IClientConfiguration configuration, ITraceSource<TraceCodes> trace, ICacheStreamFactory factory, IEsiServerConfiguration serverConfiguration)
        {
            Configuration = configuration;
            _trace = trace;
            _factory = factory;
            _serverConfiguration = serverConfiguration;
        }

        public IEnumerable<T> ListFiles<T>(CacheItem<T> item) where T : class
        {
            // Here the item name is treated as a directory, and each file in it is read as its own
            // item named "Name/fileName".
            var di = new DirectoryInfo(Configuration.StoredFilePath(EsiHost, item.Upn, item.Name));
            if (di.Exists)
            {
                // The query is deferred, so nothing is read until the caller enumerates it, and
                // each enumeration reads the files again, oldest write first, always with
                // user-scope protection.
                var items = di.GetFiles().Where(file => !Path.GetExtension(file.Name).Equals(TempExtension))
                          .OrderBy(x => x.LastWriteTimeUtc)
                          .Select(file => Read(new CacheItem<T>(item.Upn, item.Name + "/" + file.Name), SecretProtection.ScopeUser));
                return items;
            }

            return Enumerable.Empty<T>();
        }

        public T Read<T>(CacheItem<T> item, SecretProtection protection) where T : class
        {
            T val = null;

            try
            {
                GuardedFileAccess(
                    () =>
                    {
                        using (var cacheStream = CacheStorageStream<T>.Open(item, _factory, Configuration, this))
                        {
                            // An empty stream leaves val null, so the caller gets a new instance
                            // instead of a deserialization error.
                            if (cacheStream.Length() > 0)
                            {
                                using (var secretStream = new SecretStream(cacheStream.GetStream(), SecretStreamMode.Read, protection))
                                {
                                    // DetermineStream picks the raw file stream for ScopeNone, and
                                    // the SecretStream wrapper otherwise.
                                    val = new XmlSerializer(typeof(T)).Deserialize(DetermineStream(cacheStream.GetStream(), secretStream, protection)) as T;
                                }
                            }
                        }
                    },
                    item.Name);
            }
            catch (Exception ex)
            {
                _trace.Trace(TraceCodes.FailedToReadCacheItem, "T", ex.Message);
            }

            // A failure or an empty file yields a fresh instance rather than null, which requires
            // T to have a public parameterless constructor.
            return val ?? Activator.CreateInstance<T>();
        }

        public bool Write<T>(CacheItem<T> item, SecretProtection protection)
        {
            try
            {
                return GuardedFileAccess(
                    () =>
                    {
                        using (var cacheStream = CacheStorageStream<T>.Create(item, _factory, Configuration, this))
                        {
                            // There is no wrapper for ScopeNone; the inner using disposes the
                            // secret stream before the outer Dispose copies the temp file over the
                            // stored file.
                            using (var secretStream = protection == SecretProtection.ScopeNone ? null : new SecretStream(cacheStream.GetStream(), SecretStreamMode.Write, protection))
                            {
                                new XmlSerializer(typeof(T)).Serialize(DetermineStream(cacheStream.GetStream(), secretStream, protection), item.Item);
                            }
                        }
                    },
                    item.Name);
            }
            catch (Exception ex)
            {
                _trace.Trace(TraceCodes.FailedToWriteCacheItem, "T", ex.Message);
            }

            // Reached only after an exception has been caught and traced.
            return false;
        }

        public bool Delete<T>(CacheItem<T> item)
        {
            try
            {
                return GuardedFileAccess(
                    () =>
                    {
                        // Only the stored file is removed; a .tmp sibling, if present, stays.
                        if (File.Exists(Configuration.StoredFilePath(EsiHost, item.Upn, item.Name)))
                        {
                            File.Delete(Configuration.StoredFilePath(EsiHost, item.Upn, item.Name));
                        }
                    },
                    item.Name);
            }
            catch (IOException ex)
            {
                // Only IOException is caught, so other exceptions, such as
                // UnauthorizedAccessException, reach the caller.
                _trace.Trace(TraceCodes.FailedToDeleteCacheItem, "T", ex.Message);
            }

            return false;
        }

        private static Stream DetermineStream(Stream fileStream, SecretStream secretStream, SecretProtection protection)
            => protection == SecretProtection.ScopeNone ? fileStream : (Stream)secretStream;

        /// <summary>
        /// Backslashes are replaced because a mutex name may not contain them after the "Global\"
        /// prefix. For example, a\b becomes Global\Obrabex.a-b. Always returns true once perform
        /// completes.
        /// </summary>
        private bool GuardedFileAccess(Action perform, string name)
        {
            // The lock depends only on the item name, so same-named items of different users or
            // hosts also wait on each other.
            using (var mutex = new Mutex(false, @"Global\Obrabex." + name.Replace('\\', '-')))
            {
                if (mutex.WaitOne())
                {
                    try
                    {
                        perform();
                    }
                    finally
                    {
                        // Released in finally so that a throwing perform does not leave other
                        // processes blocked.
                        mutex.ReleaseMutex();
                    }
                }
            }

            return true;
        }
    }
}
