/*
 * Drives a progress window around one asynchronous provider action. The constructor copies the
 * provider's status updates into StatusText and starts the action at once. State moves from
 * InProgress to Success or Fail. On success or cancellation, the view model asks the host to close
 * through CloseWindow. The single cancel command first requests cancellation; after a failure, it
 * instead closes the window with a false result.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Obrabex.ControlLibraries.StandardControls.Controls;

namespace Obrabex.ControlLibraries.SecureMail.ViewModels
{
    public class SimpleProgressWindowViewModel : INotifyPropertyChanged, IClosableWindow
    {
        private readonly IProgressProvider _provider;
        private readonly ActionCommand _cancelCommand;

        private string _statusText;
        private string _note;
        private bool _cancelled;
        private bool _allowCancel;
        private readonly bool _closeOnSuccess;
        private readonly bool _setDialogResult;

        private ProgressState _state;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<CloseWindowEventArgs> CloseWindow;

        public SimpleProgressWindowViewModel(IProgressProvider provider, bool allowCancel = true, bool closeOnSuccess = true, bool setDialogResult = true)
        {
            _allowCancel = allowCancel;
            _closeOnSuccess = closeOnSuccess;
            _setDialogResult = setDialogResult;
            _provider = provider ?? throw new ArgumentNullException("provider");
                      
            _provider.StatusChanged += (o, a) =>
            {
                // The event arguments are ignored; the current text is read back from the
                // provider.
                StatusText = _provider.Status;
            };
            // canCancel turns false once cancellation is requested, so the command can be used
            // only once to cancel; after a failure it is enabled again to close the window.
            _cancelCommand = new ActionCommand(cancelAction, canCancel);
            // The action starts inside the constructor, and runAction runs synchronously up to its
            // first await, so State has already been set to InProgress before construction
            // returns.
            runAction();
        }

        protected void onPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected void onCloseWindow(bool result)
        {
            if (CloseWindow != null)
            {
                CloseWindow(this, new CloseWindowEventArgs(result, _setDialogResult));
            }
        }

        private bool canCancel(object parameter)
        {
            return !_cancelled || State == ProgressState.Fail;
        }

        protected virtual void cancelAction(object parameter)
        {
            // After a failure the action is over, so the same command just closes the window with
            // a false result.
            if (State == ProgressState.Fail)
            {
                onCloseWindow(false);
            }
            else
            {
                // Sets the field, not the Cancelled property, so no Cancelled change notification
                // is raised here. The flag is set before the provider is told to cancel, so
                // canCancel already reports false.
                _cancelled = true;
                _cancelCommand.RaiseCanExecuteChange();
                _provider.Cancel();
            }
        }

        private async void runAction()
        {
            try
            {
                State = ProgressState.InProgress;
                await _provider.PerformAction();
                // A cancelled run leaves State at InProgress rather than Success.
                if (!_cancelled)
                {
                    State = ProgressState.Success;
                }
                // Cancelled runs always close, with result false. A successful run closes with
                // true only when _closeOnSuccess is set; otherwise the window stays open showing
                // Success.
                if (_closeOnSuccess || _cancelled)
                {
                    onCloseWindow(!_cancelled);
                }
            }
            catch (Exception ex)
            {
                // A failure shows the exception message as the status and re-signals the cancel
                // command, which canCancel now allows because State is Fail, so the command can
                // close the window.
                State = ProgressState.Fail;
                StatusText = ex.Message;
                _cancelCommand.RaiseCanExecuteChange();
            }
        }

        public string StatusText 
        {
            get { return _statusText; }
            set { _statusText = value; onPropertyChanged("StatusText"); }
        }

        public ProgressState State
        {
            get { return _state; }
            set { _state = value; onPropertyChanged("State"); }
        }

        public bool AllowCancel
        {
            get { return _allowCancel; }
            set
            {
                if (_allowCancel != value)
                {
                    _allowCancel = value;
                    onPropertyChanged("AllowCancel");
                }
            }
        }

        public bool Cancelled
        {
            get { return _cancelled; }
            set { _cancelled = value; onPropertyChanged("Cancelled"); }
        }

        public string Note
        {
            get { return _note; }
            set { _note = value; onPropertyChanged("Note"); }
        }

        public ICommand CancelCommand { get { return _cancelCommand; } }
    }
}
