/*
 * Declares the factory FileService uses to get metadata for a path.
 */
using Obrabex.Libraries.FileOperations.IoModels;

namespace Obrabex.Libraries.FileOperations.Provider
{
    public interface IFileOpFileInfoProvider
    {
        IFileOpFileInfo InfoForFile(string fileName);
    }
}
