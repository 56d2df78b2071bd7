/*
 * Opens a stream for the file with the given name.
 */
using System.IO;

namespace Obrabex.Libraries.Packages.Providers
{
    public interface IStreamFactory
    {
        Stream Open(string filename);
    }
}
