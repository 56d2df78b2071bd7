using GalaSoft.MvvmLight.CommandWpf;
using Obrabex.ControlLibraries.FileTransferMonitor.Models;

namespace Obrabex.ControlLibraries.FileTransferMonitor
{
    /// <summary>
    /// The pause, resume and cancel commands of a task row; each passes the row's task id to the
    /// session's action manager.
    /// </summary>
    public sealed class TaskActionProvider
    {
        private readonly ISessionTaskActionManager _manager;

        public TaskActionProvider(ISessionTaskActionManager manager)
        {
            _manager = manager;
            PauseCommand = new RelayCommand<TaskInformationModel>(Pause);
            ResumeCommand = new RelayCommand<TaskInformationModel>(Resume);
            CancelCommand = new RelayCommand<TaskInformationModel>(Cancel);
        }

        public RelayCommand<TaskInformationModel> PauseCommand { get; }

        public RelayCommand<TaskInformationModel> ResumeCommand { get; }

        public RelayCommand<TaskInformationModel> CancelCommand { get; }

        private void Pause(TaskInformationModel task) => _manager.PauseTask(task.Id);

        private void Resume(TaskInformationModel task) => _manager.StartTask(task.Id);

        private void Cancel(TaskInformationModel task) => _manager.CancelTask(task.Id);
    }
}
