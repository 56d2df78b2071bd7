/*
 * Opens files for reading, with an empty stream as the fallback.
 */
using Obrabex.Libraries.Packages.Interfaces;
namespace Obrabex.Libraries.Packages.Providers
{
    public sealed class StreamFactory : IStreamFactory
    {
        /// <summary>
        /// An existing file is opened read-only; otherwise an empty MemoryStream is returned
        /// instead of an exception, and the caller is responsible for disposing either one.
        /// </summary>
        public Stream Open(string filename)
        {
            var memoryStream = new MemoryStream();

            if (File.Exists(filename))
            {
                return new FileStream(filename, FileMode.Open, FileAccess.Read);
            }

            return memoryStream;
        }
    }
}
