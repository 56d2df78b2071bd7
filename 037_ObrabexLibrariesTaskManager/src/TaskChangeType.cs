/*
 * Kinds of task change the manager reports through TaskChangedEventArgs.
 */
namespace Obrabex.Libraries.TaskManager
{
    public enum TaskChangeType
    {
        Starting,
        Stopped,
        Removed
    }
}
