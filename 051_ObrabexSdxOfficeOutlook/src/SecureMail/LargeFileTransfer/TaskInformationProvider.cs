/*
 * Turns the session's policy task information into view models for the transfer monitor, leaving
 * out Outlook large-file-transfer tasks. The filtered list is copied up front. Models are then
 * yielded lazily, one per task, with flags derived from the task state and progress message.
 */
using Obrabex.ControlLibraries.FileTransferMonitor;
using Obrabex.ControlLibraries.FileTransferMonitor.Models;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.TaskManager;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.LargeFileTransfer
{
    internal sealed class TaskInformationProvider : ISessionTaskInformationProvider
    {
        private readonly IEsiSession _session;
        
        public TaskInformationProvider(IEsiSession session)
        {
            _session = session;
        }

        public IEnumerable<TaskInformationModel> ProvideTaskInformation()
        {
            List<TaskInformation> policiesTaskInformation =
                _session.Policies().TaskInformation.Where(e => e.TaskType != TaskTypes.OutlookLft).ToList();
            

            foreach (TaskInformation task in policiesTaskInformation)
            {
                // The percentage is rounded to two places and then scaled by 100, so 0.4567
                // becomes 0.46 and then 46. It is 0 unless the task is processing and has
                // progress. A missing message shows as TaskStatusUpload. The flag after the
                // percentage is true while finalizing, or when there is no message and the task is
                // not complete.
                yield return new TaskInformationModel(
                    task.Id,
                    task.Description,
                    task.Progress?.Message ?? "TaskStatusUpload",
                    task.State == TaskState.Processing && task.Progress != null ? Math.Round(task.Progress.Percentage, 2) * 100 : 0,
                    task.Progress?.Message == "TaskStatusFinalizing" || (task.Progress?.Message == null &&  task.State != TaskState.Complete),
                    task.State == TaskState.Paused,
                    task.State == TaskState.Failed || task.State == TaskState.Queued,
                    task.State == TaskState.Complete || (task.State == TaskState.Processing && task.Progress?.Message == "TaskStatusUploadComplete"),
                    task.State == TaskState.Cancelled,
                    task.ErrorInfo?.Message);
            }
        }
    }
}
