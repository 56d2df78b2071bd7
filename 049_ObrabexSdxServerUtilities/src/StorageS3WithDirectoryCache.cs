/*
 * Combines an S3 store and a directory store under StorageWithCache, with the directory store in
 * the cache role.
 */
namespace Obrabex.Sdx.Server.Utilities
{
    using Config;
    using Common.Crypto;

    internal class StorageS3WithDirectoryCache : StorageWithCache<StorageS3, StorageDirectory>
    {
        /// <summary>
        /// Both stores get the same configuration, known types, keychain and prefix, but only the
        /// S3 store gets the block cache.
        /// </summary>
        public StorageS3WithDirectoryCache(StorageElement configuration, StorageValueType[] knownTypes, IKeychain keychain, ISparseStreamBlockCache cache, string prefix = null)
            : base(
                new StorageS3(configuration, knownTypes, keychain, cache, false, prefix), 
                new StorageDirectory(configuration, knownTypes, keychain, prefix))
        {
        }
    }
}
