namespace Obrabex.Libraries.TaskManager
{
    /// <summary>
    /// Stored as an attribute by name. Renaming a member breaks the loading of saved tasks.
    /// </summary>
    public enum TaskState
    {
        Immediate,
        Pending,
        Running,
        Stopped,
        Cancelled,
        Failed,
        Complete
    }
}
