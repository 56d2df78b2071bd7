/*
 * Stacks two StorageS3 instances under StorageWithCache, one as primary and one as cache, and
 * writes cache entries through an S3 upload.
 */
namespace Obrabex.Sdx.Server.Utilities
{
    using System.IO;
    using Config;
    using Common.Crypto;

    internal class StorageS3WithS3Cache : StorageWithCache<StorageS3, StorageS3>
    {
        /// <summary>
        /// Both get identical arguments except the boolean, which is false for the primary and true
        /// for the cache.
        /// </summary>
        public StorageS3WithS3Cache(StorageElement configuration, StorageValueType[] knownTypes, IKeychain keychain, ISparseStreamBlockCache cache, string prefix = null)
            : base(
                new StorageS3(configuration, knownTypes, keychain, cache, false, prefix), 
                new StorageS3(configuration, knownTypes, keychain, cache, true, prefix))
        {
        }

        /// <summary>
        /// Cache writes call Upload with the key, raw stream, progress callback, progress data and
        /// md5.
        /// </summary>
        protected override void CreateCacheRaw(StorageS3 cache, StorageKey key, Stream streamRaw, StorageCreateOptions options, System.Action<IStorageCreateProgress> progressFunc, StorageCreateProgress progressData, byte[] md5)
        {
            cache.Upload(key, streamRaw, progressFunc, progressData, md5);
        }
    }
}
