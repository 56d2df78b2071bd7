/*
 * Reduces file metadata to a byte length behind an interface so callers can substitute it.
 */
namespace Obrabex.Libraries.FileOperations.IoModels
{
    public interface IFileOpFileInfo
    {
        long Length();
    }
}
