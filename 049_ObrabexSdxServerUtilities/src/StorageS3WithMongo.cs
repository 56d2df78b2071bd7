/*
 * Combines an S3 store and a StorageMongo store under StorageWithCache, with the StorageMongo
 * store in the cache role.
 */
namespace Obrabex.Sdx.Server.Utilities
{
    using Config;
    using Common.Crypto;

    internal class StorageS3WithMongo : StorageWithCache<StorageS3, StorageMongo>
    {
        /// <summary>
        /// Both stores share configuration, known types, keychain and prefix, and only StorageS3
        /// receives the block cache.
        /// </summary>
        public StorageS3WithMongo(StorageElement configuration, StorageValueType[] knownTypes, IKeychain keychain, ISparseStreamBlockCache cache, string prefix = null)
            : base(
                new StorageS3(configuration, knownTypes, keychain, cache, false, prefix), 
                new StorageMongo(configuration, knownTypes, keychain, prefix))
        {
        }
    }
}
