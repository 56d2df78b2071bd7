namespace Obrabex.Libraries.TaskManager.Interfaces
{
    /// <summary>
    /// Task storage to allow the host application to move tasks outside of memory.
    /// The application may use this to store task data in a file, database, or other
    /// area (other than memory).  This can help restore state if there is a machine
    /// failure or application crash.
    /// </summary>
    public interface ITaskStorage
    {
        /// <summary>
        /// Store the task in a persistent location.  Because tasks are added to a queue
        /// that gets processed later, this method is called the first time on the task when
        /// it is added to the queue.  It will also be called every time the task's state
        /// changes so you many want to determine if the task exists or not before storing it."
        /// Do not throw any exceptions in this method or on another thread.  The calling method
        /// will catch them.
        /// </summary>
        /// <param name="task"></param>
        void Write(BaseTask task);

        /// <summary>
        /// Returns a list of all stored tasks.
        /// </summary>
        /// <returns></returns>
        BaseTask[] GetTasks();

        /// <summary>
        /// Remove the task from a persistent location.
        /// Do not throw any exceptions in this method or on another thread.  The calling method
        /// will catch them.
        /// </summary>
        /// <param name="task"></param>
        void Delete(BaseTask task);
    }
}
