/*
 * No-op storage: writes and deletes do nothing and no tasks load, so tasks live only in memory.
 */
using Obrabex.Libraries.TaskManager.Interfaces;

namespace Obrabex.Libraries.TaskManager
{
    internal sealed class DefaultTaskStorage : ITaskStorage
    {
        public void Write(BaseTask task)
        {
        }

        public BaseTask[] GetTasks()
        {
            return new BaseTask[0];
        }

        public void Delete(BaseTask task)
        {
        }
    }
}
