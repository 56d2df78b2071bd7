/*
 * Holds a cache storage and a user name for task storage. GetTasks returns a new empty array on
 * every call, so callers always receive zero tasks.
 */
using Obrabex.Libraries.MachineEnvironments.Cache;
using Obrabex.Libraries.TaskManager;
using Obrabex.Libraries.TaskManager.Interfaces;

namespace Obrabex.Libraries.SessionManagement
{
    public partial class TaskStorage : IExtendTask, ITaskStorage
    {
        #region Field(s)

        private readonly ICacheStorage _storage;
        private string _upn;

        #endregion Field(s)

        #region Constructor(s)

        public TaskStorage(ICacheStorage storage)
        {
            _storage = storage;
        }

        #endregion Constructor(s)

        #region IExtendedTask Members

        /// <summary>
        /// Write-only property: the value is kept in _upn and cannot be read back through Username.
        /// </summary>
        public string Username
        {
            set => _upn = value;
        }

        #endregion IExtendedTask Members

        #region ITaskStorage Members

        public BaseTask[] GetTasks()
        {
            return new BaseTask[0] {};
        }

        #endregion ITaskStorage Members
    }
}
