/*
 * Phases of an upload, written as a 32-bit int by UploadTaskProgressExtra.
 */
namespace Obrabex.Libraries.TaskManager
{
    public enum UploadTaskState
    {
        Unknown,
        Connecting,
        Processing,
        Finalizing
    }
}
