using System.Collections.ObjectModel;
using Obrabex.ControlLibraries.FileTransferMonitor.Models;

namespace Obrabex.ControlLibraries.FileTransferMonitor.Views
{
    /// <summary>
    /// What the transfer window binds to: the task rows and their actions.
    /// </summary>
    public sealed class TaskInformationHostViewModel
    {
        private readonly TaskStateNotifier _notifier;

        public TaskInformationHostViewModel(TaskStateNotifier notifier, TaskActionProvider actions)
        {
            _notifier = notifier;
            Actions = actions;
        }

        public ObservableCollection<TaskInformationModel> Tasks => _notifier.Tasks;

        public TaskActionProvider Actions { get; }

        public void Refresh() => _notifier.Refresh();
    }
}
