/*
 * An ICommand that passes the command parameter to the given action; without a predicate it can
 * always execute. CanExecuteChanged is raised only when RaiseCanExecuteChanged is called, so bound
 * controls re-query CanExecute only then.
 */
using System;
using System.Windows.Input;

namespace Obrabex.ControlLibraries.PreviewPane.Templates
{
    public class DelegateCommand : ICommand
    {
        private readonly Predicate<object> _canExecute;
        private readonly Action<object> _execute;

        public event EventHandler CanExecuteChanged;

        public DelegateCommand(Action<object> execute) : this(execute, null)
        {
        }

        public DelegateCommand(Action<object> execute, Predicate<object> canExecute)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            if (_canExecute == null)
            {
                return true;
            }

            return _canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            _execute(parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            // With no subscribers nothing is raised.
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, EventArgs.Empty);
        }
    }
}
