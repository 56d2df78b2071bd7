/*
 * Maps the transfer monitor's cancel, start and pause actions, each given by task id, onto the
 * session's task list, which is fetched again on every call.
 */
using Obrabex.ControlLibraries.FileTransferMonitor;
using Obrabex.Libraries.SessionManagement;
using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.LargeFileTransfer
{
    internal sealed class TaskActionManager : ISessionTaskActionManager
    {
        private readonly IEsiSession _session;

        internal TaskActionManager(IEsiSession session)
        {
            _session = session;
        }

        public void CancelTask(Guid id)
        {
            _session.Tasks().Cancel(id);
        }

        public void StartTask(Guid id)
        {
            _session.Tasks().Start(id);
        }

        public void PauseTask(Guid id)
        {
            // A task is paused by stopping it.
            _session.Tasks().Stop(id);
        }
    }
}
