/*
 * Builds a metadata wrapper for a path; constructing FileInfo does not check existence, so a
 * missing file surfaces only when Length is read.
 */
using System.IO;
using Obrabex.Libraries.FileOperations.IoModels;

namespace Obrabex.Libraries.FileOperations.Provider
{
    public class FileOpFileInfoProvider : IFileOpFileInfoProvider
    {
        public IFileOpFileInfo InfoForFile(string fileName)
        {
            var fileInfo = new FileInfo(fileName);
            return new FileOpFileInfo(fileInfo);
        }
    }
}
