/*
 * Wraps the stream for one cache item and carries out its write-to-temp-then-replace step. Create
 * opens "<stored path>.tmp" and Open opens the stored path, and both first make sure the user's
 * target and alternative folders exist. Dispose closes the stream and then, if the temp file
 * exists, copies it over the stored file and deletes it. The stored file is therefore replaced
 * only after the writer has finished and disposed.
 */
using System;
using System.IO;

namespace Obrabex.Libraries.MachineEnvironments.Cache
{
    public sealed class CacheStorageStream<T> : IDisposable
    {
        private readonly CacheItem<T> _item;
        private readonly ICacheStreamFactory _factory;
        private readonly IClientConfiguration _clientConfiguration;
        private readonly ICacheStorage _cacheStorage;
        private Stream _stream;
        /// <summary>
        /// The same suffix that CacheStorage filters out in ListFiles.
        /// </summary>
        private readonly string TempExtension = ".tmp";

        private CacheStorageStream(CacheItem<T> item, ICacheStreamFactory factory, IClientConfiguration clientConfiguration, ICacheStorage cacheStorage)
        {
            _item = item;
            _factory = factory;
            _clientConfiguration = clientConfiguration;
            _cacheStorage = cacheStorage;
        }

        private void CreateStream()
        {
            Configure(_item.Upn);
            _stream = _factory.Open(_clientConfiguration.StoredFilePath(_cacheStorage.EsiHost, _item.Upn, _item.Name) + TempExtension);
        }

        private void OpenStream()
        {
            Configure(_item.Upn);
            _stream = _factory.Open(_clientConfiguration.StoredFilePath(_cacheStorage.EsiHost, _item.Upn, _item.Name));
        }

        public long Length()
        {
            if (_stream == null)
            {
                // -1 signals that there is no stream, which is distinct from the 0 of an empty
                // file.
                return -1;
            }

            return _stream.Length;
        }

        public Stream GetStream() => _stream;

        public void Dispose()
        {
            _stream?.Dispose();
            var tempPath = _clientConfiguration.StoredFilePath(_cacheStorage.EsiHost, _item.Upn, _item.Name) + TempExtension;
            // Any .tmp file present at this point replaces the stored file, even when this
            // instance came from Open.
            if (!File.Exists(tempPath))
            {
                return;
            }

            var cachePath = _clientConfiguration.StoredFilePath(_cacheStorage.EsiHost, _item.Upn, _item.Name);
            // With overwrite set to true, an existing stored file is replaced; the temp file is
            // deleted only after the copy succeeds.
            File.Copy(tempPath, cachePath, true);
            File.Delete(tempPath);
        }

        private void Configure(string upn)
        {
            // Without a user name no folders are created, so the target path must already exist.
            if (string.IsNullOrEmpty(upn))
            {
                return;
            }

            Directory.CreateDirectory(Path.Combine(_clientConfiguration.StoredFilePath(_cacheStorage.EsiHost, upn, ""), _cacheStorage.TargetFolder));
            Directory.CreateDirectory(Path.Combine(_clientConfiguration.StoredFilePath(_cacheStorage.EsiHost, upn, ""), _cacheStorage.AlternativeFolder));
        }

        public static CacheStorageStream<T> Create(CacheItem<T> item, ICacheStreamFactory factory, IClientConfiguration clientConfiguration, ICacheStorage cacheStorage)
        {
            var cacheStream = new CacheStorageStream<T>(item, factory, clientConfiguration, cacheStorage);
            cacheStream.CreateStream();
            return cacheStream;
        }

        public static CacheStorageStream<T> Open(CacheItem<T> item, ICacheStreamFactory factory, IClientConfiguration clientConfiguration, ICacheStorage cacheStorage)
        {
            var cacheStream = new CacheStorageStream<T>(item, factory, clientConfiguration, cacheStorage);
            cacheStream.OpenStream();
            return cacheStream;
        }
    }
}
