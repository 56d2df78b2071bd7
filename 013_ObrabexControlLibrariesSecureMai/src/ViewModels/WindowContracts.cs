using System;
using System.Threading.Tasks;
using Obrabex.ControlLibraries.SecureMail.Templates;

namespace Obrabex.ControlLibraries.SecureMail.ViewModels
{
    /// <summary>
    /// A view model that asks its window to close.
    /// </summary>
    public interface IClosableWindow
    {
        event EventHandler<CloseWindowEventArgs> CloseWindow;
    }

    public class CloseWindowEventArgs : EventArgs
    {
        public CloseWindowEventArgs(bool dialogResult, bool setDialogResult)
        {
            DialogResult = dialogResult;
            SetDialogResult = setDialogResult;
        }

        public bool DialogResult { get; }

        /// <summary>
        /// False for a window not shown with ShowDialog, where DialogResult may not be set.
        /// </summary>
        public bool SetDialogResult { get; }
    }

    public class ActionCommand : DelegateCommand
    {
        public ActionCommand(Action<object> execute) : base(execute)
        {
        }

        public ActionCommand(Action<object> execute, Func<object, bool> canExecute) : base(execute, p => canExecute(p))
        {
        }

        public void RaiseCanExecuteChange() => RaiseCanExecuteChanged();
    }

    /// <summary>
    /// The work a SimpleProgressWindow runs and shows.
    /// </summary>
    public interface IProgressProvider
    {
        string Status { get; }

        event EventHandler StatusChanged;

        Task PerformAction();

        void Cancel();
    }

    /// <summary>
    /// The preview pane's view model: the actions of SwitchPreviewWpf's buttons and Escape.
    /// </summary>
    public interface IPreviewHandler
    {
        void ClosePreview();

        void Reply(bool all);

        void Forward();
    }
}
