/*
 * Shows a modal message dialog whose icon, texts, checkbox, progress bar and buttons are all bound
 * to a TaskDialogViewModel set as its DataContext. Each static Show method builds the model, opens
 * the window with ShowDialog on a parent handle, and then reads either the boolean dialog result
 * or the integer TaskDialogResult that the model records. A button click runs the model's
 * ButtonClick command, which receives the button and the dialog, stores the button's numeric Tag,
 * sets DialogResult and closes the window. On load the window moves keyboard focus to a bottom
 * button picked by FocusedButton.
 */
using System.Windows;
using System.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using Obrabex.ControlLibraries.SecureMail.Extensions;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;

namespace Obrabex.ControlLibraries.SecureMail.Windows
{
    /// <summary>
    /// Interaction logic for TaskDialog.xaml
    /// </summary>
    public partial class TaskDialog: CenterWindow
    {
        public TaskDialog()
        {
            Loaded += TaskDialog_Loaded;
            InitializeComponent();
        }

        
        /// <summary>
        /// Focus is set on Loaded because the button containers of ItemsControlBottom exist only
        /// after layout. With FocusedButton at 0 the last displayed item gets focus; otherwise
        /// every item whose Id matches is focused in turn, so the last match wins.
        /// </summary>
        void TaskDialog_Loaded(object sender, EventArgs e)
        {
            if (FocusedButton == 0)
            {
                // For custom buttons without command links the list arrives reversed, so the last
                // item is the first button the caller passed: with [Yes, No, Cancel] the display
                // order is Cancel, No, Yes, and Yes gets focus.
                Button okButton = FindVisualChild<Button>(ItemsControlBottom.ItemContainerGenerator.ContainerFromIndex(ItemsControlBottom.Items.Count - 1));
                FocusManager.SetFocusedElement(ItemsControlBottom, okButton);
            }
            else
            {
                foreach (var item in ItemsControlBottom.Items)
                {
                    if ((item as TaskDialogButton).Id == FocusedButton)
                    {
                        Button okButton = FindVisualChild<Button>(ItemsControlBottom.ItemContainerGenerator.ContainerFromItem(item));
                        FocusManager.SetFocusedElement(ItemsControlBottom, okButton);
                    }
                }
            }

        }

        /// <summary>
        /// Gets the first element of a given Type from a DependencyObject.
        /// </summary>
        /// <typeparam name="T">The Type of DependencyObject you wish to retrieve.</typeparam>
        /// <param name="depObj">The source DependencyObject to search.</param>
        /// <returns>The first matching instance of the given Type.</returns>
        public static T FindVisualChild<T>(DependencyObject depObj)
            where T : DependencyObject
        {
            // Searches depth-first: each child is tested before its own subtree, and a match
            // inside an earlier sibling's subtree beats a later sibling. Returns null when depObj
            // is null or when nothing matches.
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                    if (child is T)
                    {
                        return (T)child;
                    }

                    T childOfChild = FindVisualChild<T>(child);

                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }

            return null;
        }


        /// <summary>
        /// 0 means the last bottom item; any other value is compared with TaskDialogButton.Id. None
        /// of the static Show methods set it, so the dialogs they build use 0.
        /// </summary>
        public int FocusedButton { get; set; }

        /// <summary>
        /// Returns true only when the dialog result is true; false and a null result both come back
        /// as false.
        /// </summary>
        public static bool ShowMessage(TaskDialogIcon icon, string instruction, string message, IntPtr parent, TaskDialogCommonButtons buttons = TaskDialogCommonButtons.OK)
        {
            var dialog = new TaskDialog();
            TaskDialogViewModel model = new TaskDialogViewModel { HeaderIcon = icon, MainInstruction = instruction, Content = message, CommonButtons = buttons};
            dialog.DataContext = model;
            return (dialog.ShowDialog(parent).GetValueOrDefault()) ;
        }

        /// <summary>
        /// The progress value goes through the ProgressPercentage setter, so a value such as 50
        /// instead of 0.5 throws ArgumentOutOfRangeException before the window opens.
        /// </summary>
        public static bool ShowMessage(TaskDialogIcon icon, string instruction, string message, IntPtr parent, string footer = null, bool showClientVersion=false, string checkboxText = null, bool useCommandLinks = false, bool showProgress = false, double progressPercentage = 0, bool isChecked = false, TaskDialogCommonButtons buttons = TaskDialogCommonButtons.OK)
        {
            var dialog = new TaskDialog();
            TaskDialogViewModel model = new TaskDialogViewModel { HeaderIcon = icon, MainInstruction = instruction, Content = message, CommonButtons = buttons, ExtraInfo = footer, VerificationText = checkboxText, UseCommandLinks= useCommandLinks, ShowProgress = showProgress, ProgressPercentage = progressPercentage, ShowClientVersion = showClientVersion, Checked=isChecked};
            dialog.DataContext = model;
            return (dialog.ShowDialog(parent).GetValueOrDefault());
        }

        /// <summary>
        /// Returns the Tag number of the clicked button, or 0 if the window closes without a tagged
        /// button being clicked. CommonButtons is left at its default, so only the given buttons
        /// describe the choices.
        /// </summary>
        public static int ShowMessageCustomButtons(TaskDialogIcon icon, string instruction, string message, IntPtr parent, ObservableCollection<TaskDialogButton> buttons, string footer = null, bool showClientVersion = false, string checkboxText = null, bool useCommandLinks = false, bool showProgress = false, double progressPercentage = 0, bool isChecked = false)
        {
            var dialog = new TaskDialog();
            // The order is reversed for ordinary buttons but kept for command links, which also
            // changes which button the load handler focuses by default.
            TaskDialogButton[] buttonArray = useCommandLinks ? buttons.ToArray() : buttons.Reverse().ToArray();
            TaskDialogViewModel model = new TaskDialogViewModel { HeaderIcon = icon, MainInstruction = instruction, Content = message, ExtraInfo = footer, VerificationText = checkboxText, UseCommandLinks = useCommandLinks, ShowProgress = showProgress, ProgressPercentage = progressPercentage, ShowClientVersion = showClientVersion, Checked = isChecked, CustomButtons=buttonArray};
            dialog.DataContext = model;
            dialog.ShowDialog(parent);
            return model.TaskDialogResult;
        }

        /// <summary>
        /// Always uses the Warning icon and returns the numeric TaskDialogResult rather than a
        /// boolean, so the caller compares it with button tags.
        /// </summary>
        public static int ShowError(string title, string message, TaskDialogCommonButtons buttons, IntPtr parent)
        {
            var dialog = new TaskDialog();
            TaskDialogViewModel model = new TaskDialogViewModel { MainInstruction = title, Content = message, CommonButtons = buttons, HeaderIcon = TaskDialogIcon.Warning};
            dialog.DataContext = model;
            dialog.ShowDialog(parent);
            return model.TaskDialogResult;
        }

    }

    /// <summary>
    /// Turns any bound value into a presence flag: null gives false, and any other value, an empty
    /// string included, gives true.
    /// </summary>
    public class NullToBoolConverter : IValueConverter
    {
        public object Convert(
             object value,
             Type targetType,
             object parameter,
             CultureInfo culture)
        {
            return value != null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter, because converting back always throws.
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Holds every value the dialog binds to, and each setter raises PropertyChanged for its own
    /// property. TaskDialogResult is the one value written back from the view, by
    /// ButtonClickMethod.
    /// </summary>
    public class TaskDialogViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Expects an object array holding the clicked Button at index 0 and the owning TaskDialog
        /// at index 1. A Tag of "6" sets TaskDialogResult to 6, and a Tag that is not a number
        /// makes int.Parse throw. IsCancel is tested before IsDefault, so a button flagged both
        /// ends with DialogResult true; a button with neither flag leaves it unset.
        /// </summary>
        public void ButtonClickMethod(object parameter)
        {
            if (parameter == null) return;
            object[] parameters = parameter as object[];
            Button button = parameters[0] as Button;
            Windows.TaskDialog dialog = parameters[1] as Windows.TaskDialog;
            if (button.Tag != null)
            {
                TaskDialogResult = int.Parse(button.Tag.ToString());
            }
            if (button.IsCancel)
            {
                dialog.DialogResult = false;
            }
            if (button.IsDefault)
            {
                dialog.DialogResult = true;
            }

            dialog.Close();
        }

        public TaskDialogViewModel()
        {
            // The command has no can-execute check, so every bound button stays enabled.
            ButtonClick = new RelayCommand<object>(ButtonClickMethod);

        }

        public System.Windows.Input.ICommand ButtonClick { get; set; }

        private string _mainInstruction;

        public string MainInstruction
        {
            get
            {
                return _mainInstruction;
            }
            set
            {
                _mainInstruction = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed on each read by formatting the version through the file reader with the key
        /// TaskDialogVersionFormat1. It has no field of its own, so the Version setter raises its
        /// change notice.
        /// </summary>
        public string ClientVersion
        {
            get
            {
                return DynamicTextControl.FileReaderCache.ObrabexFileReader.ReplaceWithParameters("TaskDialogVersionFormat1", _version.ToModernDateFormat());
            }
        }

        private string _content;

        public string Content
        {
            get
            {
                return _content;
            }
            set
            {
                _content = value;
                OnPropertyChanged();
            }
        }

        private string _checkboxText;

        private TaskDialogButton[] _buttons;

        public TaskDialogButton[] CustomButtons
        {
            get { return _buttons; }
            set
            {
                _buttons = value;
                OnPropertyChanged();
            }
        }


        private TaskDialogIcon _state;

        public TaskDialogIcon HeaderIcon
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                OnPropertyChanged();
            }
        }
        private bool _showClientVersion;
        public bool ShowClientVersion
        {
            get
            {
                return _showClientVersion;
            }
            set
            {
                _showClientVersion = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ShowClientVersion));
            }
        }
        /// <summary>
        /// GetExecutingAssembly returns the assembly that contains this class, so by default the
        /// dialog shows this library's version rather than the host application's.
        /// </summary>
        private Version _version = Assembly.GetExecutingAssembly().GetName().Version;
        public Version Version
        {
            get
            {
                return _version;
            }
            set
            {
                _version = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ClientVersion));
            }
        }
        private bool _checked;
        public bool Checked
        {
            get
            {
                return _checked;
            }
            set
            {
                _checked = value;
                OnPropertyChanged();
            }
        }

        private string _verificationText;

        public string VerificationText
        {
            get
            {
                return _verificationText;
            }
            set
            {
                _verificationText = value;
                OnPropertyChanged();
            }
        }

        private bool _showFooter;

        private bool _useCommandLinks;

        public bool UseCommandLinks
        {
            get
            {
                return _useCommandLinks;
            }
            set
            {
                _useCommandLinks = value;
                OnPropertyChanged();
            }
        }

        private TaskDialogCommonButtons _commonButtons;

        private string _extraInfo;

        private int _taskDialogResult;

        private bool _showProgress;
        private double? _progressPercentage;

        public bool ShowProgress
        {
            get
            {
                return _showProgress;
            }
            set
            {
                _showProgress = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// A fraction from 0.0 to 1.0, or null for no value; 0.25 is accepted and 25 throws.
        /// </summary>
        public double? ProgressPercentage
        {
            get
            {
                return _progressPercentage;
            }
            set
            {
                if (value != null && (value < 0 || value > 1.0))
                {
                    throw new ArgumentOutOfRangeException("Must be between 0.0 and 1.0");
                }
                _progressPercentage = value;
                OnPropertyChanged();
            }
        }


        public string ExtraInfo
        {
            get
            {
                return _extraInfo;
            }
            set
            {
                _extraInfo = value;
                OnPropertyChanged();
            }
        }

        public TaskDialogCommonButtons CommonButtons
        {
            get
            {
                return _commonButtons;
            }
            set
            {
                _commonButtons = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stays 0 until a button with a numeric Tag is clicked.
        /// </summary>
        public int TaskDialogResult
        {
            get
            {
                return _taskDialogResult;
            }
            set
            {
                _taskDialogResult = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is given.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        }
    }
}
