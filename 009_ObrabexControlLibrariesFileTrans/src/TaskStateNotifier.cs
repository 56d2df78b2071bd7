using System.Collections.ObjectModel;
using System.Linq;
using Obrabex.ControlLibraries.FileTransferMonitor.Models;

namespace Obrabex.ControlLibraries.FileTransferMonitor
{
    /// <summary>
    /// Keeps one model per session task. Each Refresh reads the provider: a known task (by Id) takes
    /// the new values, so its model raises PropertyChanged for what changed; new tasks are added and
    /// tasks no longer listed are removed.
    /// </summary>
    public sealed class TaskStateNotifier
    {
        private readonly ISessionTaskInformationProvider _provider;

        public TaskStateNotifier(ISessionTaskInformationProvider provider)
        {
            _provider = provider;
        }

        public ObservableCollection<TaskInformationModel> Tasks { get; } = new ObservableCollection<TaskInformationModel>();

        public void Refresh()
        {
            var current = _provider.ProvideTaskInformation().ToList();

            foreach (var gone in Tasks.Where(t => current.All(c => c.Id != t.Id)).ToList())
            {
                Tasks.Remove(gone);
            }

            foreach (var info in current)
            {
                var model = Tasks.FirstOrDefault(t => t.Id == info.Id);
                if (model == null)
                {
                    Tasks.Add(info);
                    continue;
                }

                model.Information = info.Information;
                model.Progress = info.Progress;
                model.Uploading = info.Uploading;
                model.Paused = info.Paused;
                model.Failed = info.Failed;
                model.Pending = info.Pending;
                model.Cancelling = info.Cancelling;
                model.ErrorInfo = info.ErrorInfo;
            }
        }
    }
}
