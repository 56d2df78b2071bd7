/*
 * Opens cache files with FileMode.OpenOrCreate, so a missing file becomes a new empty one.
 */
using System.IO;

namespace Obrabex.Libraries.MachineEnvironments.Cache
{
    public class CacheStreamFactory : ICacheStreamFactory
    {
        public Stream Open(string filename) => new FileStream(filename, FileMode.OpenOrCreate);
    }
}
