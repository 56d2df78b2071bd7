/*
 * Reads, writes, deletes and lists XML-serialized cache items in files whose paths come from the
 * configuration, the ESI host, the item UPN and the item name. Each file operation runs under a
 * named global mutex derived from the item name. A SecretStream wraps the file stream unless
 * SecretProtection.None is requested. Read failures return null rather than throwing, and
 * ListFiles drops such items.
 */
using Obrabex.Common.Crypto;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Libraries.MachineEnvironments.Cache;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Serializers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using ITraceSource = Obrabex.Common.Diagnostics.ITraceSource<Obrabex.Sdx.Office.Outlook.Diagnostics.AddinEventIds>;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Tasks
{
    public class TaskCacheStorage : ICacheStorage
    {
        /// <summary>
        /// Static, so each new instance replaces the serializer used by every instance.
        /// </summary>
        private static IObrabexSerializer _obrabexSerializer;

        private readonly ICacheStreamFactory _factory;
        private readonly IEsiServerConfiguration _serverConfiguration;
        private readonly ITraceSource _traceWrapper;
        /// <summary>
        /// Files with this extension are skipped by ListFiles.
        /// </summary>
        private readonly string TempExtension = ".tmp";

        public string TargetFolder { get; set; }
        public string AlternativeFolder { get; set; }
        public string EsiHost => _serverConfiguration.EsiHost;
        public IClientConfiguration Configuration { get; }

        public TaskCacheStorage(
            IClientConfiguration configuration,
            ITraceSource traceWrapper,
            ICacheStreamFactory factory,
            IObrabexSerializerFactory obrabexSerializerFactory,
            IEsiServerConfiguration serverConfiguration)
        {
            Configuration = configuration;
            _traceWrapper = traceWrapper;
            _factory = factory;
            _serverConfiguration = serverConfiguration;
            _obrabexSerializer = obrabexSerializerFactory.Create();
        }

        public T Read<T>(CacheItem<T> item, SecretProtection protection) where T : class
        {
            T val = default;
            // Failures return null. InvalidOperationException, which XmlSerializer raises for
            // content it cannot deserialize, is dropped silently, while other exceptions are
            // traced.
            try
            {
                GuardedFileAccess(() =>
                {
                    using (var stream = CacheStorageStream<T>.Open(item, _factory, Configuration, this))
                    {
                        // An empty stream leaves val at its default, null.
                        if (stream.Length() > 0)
                        {
                            using (var out_stream = new SecretStream(stream.GetStream(), SecretStreamMode.Read, protection))
                            {   
                                XmlSerializer serializer = _obrabexSerializer.Load<T>();
                                // The SecretStream is always created over the file stream, but
                                // DetermineStream uses it only when protection is not None.
                                val = serializer.Deserialize(DetermineStream(stream.GetStream(), out_stream, protection)) as T;
                            }
                        }
                    }
                }, item.Name);
            }
            catch (InvalidOperationException) { }
            catch (Exception e)
            {
                _traceWrapper.Trace(AddinEventIds.FailedToReadTaskCacheItem, typeof(T).Name, e.Message);
            }

            return val;
        }

        public bool Write<T>(CacheItem<T> item, SecretProtection protection)
        {
            try
            {
                return GuardedFileAccess(() =>
                {
                    using (CacheStorageStream<T> stream = CacheStorageStream<T>.Create(item, _factory, Configuration, this))
                    {
                        using (SecretStream out_stream = new SecretStream(stream.GetStream(), SecretStreamMode.Write, protection))
                        {
                            XmlSerializer serializer = _obrabexSerializer.Load<T>();
                            // Uses the same protection choice as Read, so a file has to be read
                            // with the protection it was written with.
                            serializer.Serialize(DetermineStream(stream.GetStream(), out_stream, protection), item.Item);
                        }
                    }
                }, item.Name);
            }
            catch (Exception e)
            {
                // A failure is traced and reported as false.
                _traceWrapper.Trace(AddinEventIds.FailedToWriteTaskCacheItem, typeof(T).Name, e.Message);
            }

            return false;
        }

        public bool Delete<T>(CacheItem<T> item)
        {
            try
            {
                return GuardedFileAccess(() =>
                {
                    // A missing file is not treated as an error.
                    if (File.Exists(Configuration.StoredFilePath(EsiHost, item.Upn, item.Name)))
                    {
                        File.Delete(Configuration.StoredFilePath(EsiHost, item.Upn, item.Name));
                    }
                }, item.Name);
            }
            catch (IOException e)
            {
                // Only IOException is caught here; other exceptions propagate to the caller.
                _traceWrapper.Trace(AddinEventIds.FailedToDeleteTaskCacheItem, typeof(T).Name, e.Message);
            }

            return false;
        }

        public IEnumerable<T> ListFiles<T>(CacheItem<T> item) where T : class
        {
            // Here the stored path for item.Name is treated as a directory whose files are the
            // individual items.
            DirectoryInfo directory_info = new DirectoryInfo(Configuration.StoredFilePath(EsiHost, item.Upn, item.Name));

            if (directory_info.Exists)
            {
                // Lazy: files are read only when the result is enumerated, oldest write first.
                // Each is read as item.Name + "/" + file name with LocalMachine protection, and
                // unreadable files yield null and are filtered out.
                return directory_info.GetFiles()
                    .Where(file => !Path.GetExtension(file.Name).Equals(TempExtension))
                    .OrderBy(x => x.LastWriteTimeUtc)
                    .Select(file => Read(new CacheItem<T>(item.Upn, item.Name + "/" + file.Name), SecretProtection.LocalMachine))
                    .Where(cachedItem => cachedItem != null);
            }

            return Enumerable.Empty<T>();
        }

        static Stream DetermineStream(Stream fileStream, SecretStream secretStream, SecretProtection protection)
        {
            return (protection != SecretProtection.None) ? secretStream : fileStream;
        }

        private bool GuardedFileAccess(Action perform, string name)
        {
            // Backslashes become '-' because the only backslash allowed in the name separates the
            // Global\ prefix. For example, "tasks\a" gives "Global\Obrabex.tasks-a", shared by
            // every session on the machine.
            var mutexName = $@"Global\{"Obrabex." + name.Replace('\\', '-')}";

            using (var mutex = new Mutex(false, mutexName))
            {
                // perform runs only if the mutex is obtained within one second; otherwise nothing
                // is done.
                if (mutex.WaitOne(1000))
                {
                    try
                    {
                        perform();
                    }
                    finally
                    {
                        // Released in finally, so an exception from perform does not leave the
                        // mutex held.
                        mutex.ReleaseMutex();
                    }
                }
            }

            return true;
        }
    }
}
