/*
 * Declares a typed put and a try-get; a put overwrites unless other options are given.
 */
namespace Obrabex.Sdx.Server.Utilities
{
    public interface IStoragePersistence<T>
    {
        void Put(T data, StorageCreateOptions options = StorageCreateOptions.Overwrite);

        bool TryGet(out T data);
    }
}
