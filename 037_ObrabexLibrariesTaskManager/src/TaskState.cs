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
        Complete,
        // Names the Outlook add-in's large-file tasks use.
        Crashed,
        Processing,
        Queued,
        Paused
    }
}
