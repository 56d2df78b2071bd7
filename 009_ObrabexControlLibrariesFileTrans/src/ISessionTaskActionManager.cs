using System;

namespace Obrabex.ControlLibraries.FileTransferMonitor
{
    /// <summary>
    /// Acts on one session task by id; StartTask resumes a paused task.
    /// </summary>
    public interface ISessionTaskActionManager
    {
        void CancelTask(Guid id);

        void StartTask(Guid id);

        void PauseTask(Guid id);
    }
}
