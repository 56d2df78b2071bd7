using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Obrabex.ControlLibraries.FileTransferMonitor.Views
{
    /// <summary>
    /// The transfer window: owned by the given native window, it reads the session's tasks once a
    /// second while open.
    /// </summary>
    public partial class TaskInformationHost : Window
    {
        private readonly DispatcherTimer _timer;

        public TaskInformationHost(TaskStateNotifier notifier, TaskActionProvider actions, IntPtr owner)
        {
            InitializeComponent();
            var viewModel = new TaskInformationHostViewModel(notifier, actions);
            DataContext = viewModel;
            new WindowInteropHelper(this).Owner = owner;

            viewModel.Refresh();
            _timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, (s, e) => viewModel.Refresh(), Dispatcher);
            Closed += (s, e) => _timer.Stop();
        }
    }
}
