/*
 * Wraps a FileInfo and exposes only its length; the internal constructor limits creation to this
 * assembly, such as the provider.
 */
using System.IO;

namespace Obrabex.Libraries.FileOperations.IoModels
{
    public class FileOpFileInfo : IFileOpFileInfo
    {
        private readonly FileInfo _fileInfo;

        internal FileOpFileInfo(FileInfo fileInfo)
        {
            _fileInfo = fileInfo;
        }

        public long Length()
        {
            return _fileInfo.Length;
        }
    }
}
