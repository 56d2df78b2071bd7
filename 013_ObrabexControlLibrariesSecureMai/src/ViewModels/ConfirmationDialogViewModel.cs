/*
 * View model for a yes/no dialog that exposes a question and a title for binding, plus OK and
 * Cancel commands. It asks its host to close the window by raising CloseWindow. OK closes with a
 * true result and Cancel with false, so the caller reads the answer from that result. Both pass
 * true as the second event argument.
 */
using System;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Obrabex.ControlLibraries.SecureMail.ViewModels
{
    public class ConfirmationDialogViewModel : INotifyPropertyChanged, IClosableWindow
    {
        private string _question;
        private string _title;

        private readonly ActionCommand _okCommand;
        private readonly ActionCommand _cancelCommand;

        public event EventHandler<CloseWindowEventArgs> CloseWindow;

        public ConfirmationDialogViewModel(string question, string title)
        {
            Question = question;
            Title = title;
            _okCommand = new ActionCommand(okAction);
            _cancelCommand = new ActionCommand(cancelAction);
        }

        /// <summary>
        /// Does nothing if no window has subscribed, so the dialog stays open.
        /// </summary>
        private void okAction(object parameter)
        {
            if (CloseWindow != null)
            {
                CloseWindow(this, new CloseWindowEventArgs(true, true));
            }
        }

        private void cancelAction(object parameter)
        {
            if (CloseWindow != null)
            {
                CloseWindow(this, new CloseWindowEventArgs(false, true));
            }
        }
        #region properties
        public string Question
        {
            get { return _question; }
            // CallerMemberName fills in the property name, so each setter raises a change for
            // itself even when the value is unchanged.
            set { _question = value; OnPropertyChanged(); }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; OnPropertyChanged(); }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand; }
        }
        
        public ICommand OkCommand
        {
            get { return _okCommand; }
        }

        #endregion
       
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
