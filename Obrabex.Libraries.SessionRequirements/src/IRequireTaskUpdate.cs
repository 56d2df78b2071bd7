using Obrabex.Libraries.TaskManager;

namespace Obrabex.Libraries.SessionRequirements
{
    /// <summary>
    /// Queues a task on the session.
    /// </summary>
    public interface IRequireTaskUpdate
    {
        void Add(BaseTask task);
    }
}
