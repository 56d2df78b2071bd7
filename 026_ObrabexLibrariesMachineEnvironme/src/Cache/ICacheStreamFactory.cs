/*
 * Supplies the stream for a cache file path; CacheStorageStream opens every file through it.
 */
using System.IO;

namespace Obrabex.Libraries.MachineEnvironments.Cache
{
    public interface ICacheStreamFactory
    {
        Stream Open(string filename);
    }
}
