/*
 * Backs a password entry screen for opening a package offline. Each InternalAccess call counts one
 * attempt. The first five attempts forward to AccessPackageCommand. The sixth disables the button
 * and starts a 30-second DispatcherTimer, and its tick resets the counter and lifts the lock.
 * ButtonEnabled is recalculated from Password and DontReEnable on every read, and Password changes
 * also raise notification for ButtonEnabled so the view reads it again. Clear keeps the attempt
 * count only when the same package label comes back, using a static field shared by all instances.
 */
using System;
using System.Windows.Threading;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.PreviewPane.Templates;
using TimeSpan = System.TimeSpan;

namespace Obrabex.ControlLibraries.PreviewPane.ViewModels
{
    public class SdxOfflineAccessViewModel : SdxBaseViewModel
    {
        DispatcherTimer _timer = new DispatcherTimer();
        public DispatcherTimer Timer { get => _timer; set => _timer = value; }

        private bool _showPassword;
        private bool _hasTextEnabled;
        private bool _buttonEnabled;
        private bool _dontReEnable;
        private string _labelNote;
        private string _labelPackage;
        private string _password;
        /// <summary>
        /// Static, so it holds the label from the last Clear of any instance.
        /// </summary>
        private static string _previousPackage;
        private int _counter;
        private string _labelAuthor;

        public System.Windows.Input.ICommand AccessPackageCommand { get; set; }
        public System.Windows.Input.ICommand InternalAccessCommand
        {
            get { return new DelegateCommand(InternalAccess); }
        }

        /// <summary>
        /// Resets the password fields. Counter is reset only when the label differs from the one
        /// seen at the previous Clear. For example, with three attempts on package A and another
        /// Clear on A, Counter stays at 3, so three more attempts reach the lockout.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            Password = "";
            ShowPassword = false;
            if (_previousPackage != LabelPackage)
            {
                Counter = 0;
            }
            ButtonEnabled = false;
            _previousPackage = LabelPackage;
        }


        public bool DontReEnable
        {
            get => _dontReEnable;
            set => _dontReEnable = value;
        }
        public int Counter
        {
            get => _counter;
            set => _counter = value;
        }

        /// <summary>
        /// Counter is incremented before the check. AccessPackageCommand must be assigned before
        /// any call reaches the else branch.
        /// </summary>
        private void InternalAccess(Object o)
        {
            Counter++;

            if (Counter == 6)
            {
                // Lockout lasts 30000 ms, which is 30 seconds, until Timer_Elapsed runs.
                Timer.Interval = TimeSpan.FromMilliseconds(30000);
                Timer.Start();
                DontReEnable = true;
                ButtonEnabled = false;
                Timer.Tick += Timer_Elapsed;
            }
            else
            {
                ButtonEnabled = true;
                AccessPackageCommand.Execute(this);
            }
        }
        /// <summary>
        /// This setter and those of LabelAuthor, LabelPackage and Password ignore null and
        /// unchanged values, so null never clears them and repeated values raise no notification.
        /// </summary>
        public string LabelNote
        {
            get => _labelNote;
            set
            {
                if (_labelNote != value && value != null)
                {
                    _labelNote = value;
                    OnPropertyChanged("LabelNote");
                }
            }
        }
        /// <summary>
        /// Every read calls TestEnable first, which overwrites the stored value. A value assigned
        /// through the setter therefore only matters for raising notification. For example, setting
        /// true with an empty password still reads false.
        /// </summary>
        public bool ButtonEnabled
        {
            get 
            {
                TestEnable();
                 return _buttonEnabled; 
            }
            set
            {
                _buttonEnabled = value;
                OnPropertyChanged("ButtonEnabled");
            }
        }

        /// <summary>
        /// Enabled only when Password is non-empty and no lockout is active.
        /// </summary>
        private void TestEnable()
        {
            if (string.IsNullOrEmpty(Password))
            {
                _buttonEnabled = false;
                return;
            }

            if (DontReEnable)
            {
                _buttonEnabled = false;
                return;
            }
            _buttonEnabled = true;
        }

        public string LabelAuthor
        {
            get => _labelAuthor;
            set
            {
                if (_labelAuthor != value && value != null)
                {
                    _labelAuthor = value;
                    OnPropertyChanged("LabelAuthor");
                }
            }
        }
        public string LabelPackage
        {
            get => _labelPackage;
            set
            {
                if (_labelPackage != value && value != null )
                {
                    _labelPackage = value;
                    OnPropertyChanged("LabelPackage");
                }
            }
        }
        public string Password
        {
            get => _password;
            set
            {
                if (_password != value && value != null)
                {
                    _password = value;
                    OnPropertyChanged("Password");
                    OnPropertyChanged("ButtonEnabled");
                }
            }
        }

        public bool ShowPassword
        {
            get => _showPassword;
            set
            {
                _showPassword = value;
                OnPropertyChanged("ShowPassword");
            }
        }

        /// <summary>
        /// The assigned value is ignored. The flag becomes true whenever _password is non-null,
        /// including the empty string that Clear sets.
        /// </summary>
        public bool HasTextEnabled
        {
            get => _hasTextEnabled;

            set
            {
                if (_password != null)
                {
                    _hasTextEnabled = true;
                    OnPropertyChanged("HasTextEnabled");
                }
                else
                {
                    _hasTextEnabled = false;
                    OnPropertyChanged("HasTextEnabled");
                }
            }
        }

        /// <summary>
        /// Runs on the first tick and stops the timer, so each lockout ends after one interval with
        /// the counter back at 0.
        /// </summary>
        private void Timer_Elapsed(Object ob, EventArgs ev)
        {
            Counter = 0;
            DontReEnable = false;
            ButtonEnabled = true;
            Timer.Stop();
        }
    }
}
