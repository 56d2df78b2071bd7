/*
 * Three code-built display controls whose properties forward straight to the inner WPF elements,
 * so reading a property returns what the element currently holds. LftFileOpenControl shows a path
 * and hands that same path to both of its buttons' commands. VersionControl shows a right-aligned
 * version string. ValidationControl stacks three item lists, each showing its items' Text.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Obrabex.ControlLibraries.UserDialogs.Models;

namespace Obrabex.ControlLibraries.UserDialogs.Controls
{
    /// <summary>
    /// The downloaded file's path with commands to open the file and its folder (the path is the parameter).
    /// </summary>
    public class LftFileOpenControl : UserControl
    {
        /// <summary>
        /// The elements are built as field initializers, so the constructor only arranges them, and
        /// the path wraps so a long path stays inside the control's width.
        /// </summary>
        private readonly TextBlock _path = new TextBlock { TextWrapping = TextWrapping.Wrap };
        private readonly System.Windows.Controls.Button _openFile = new System.Windows.Controls.Button { Content = "Open file", Margin = new Thickness(4) };
        private readonly System.Windows.Controls.Button _openExplorer = new System.Windows.Controls.Button { Content = "Open folder", Margin = new Thickness(4) };

        public LftFileOpenControl()
        {
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(_openFile);
            buttons.Children.Add(_openExplorer);
            var panel = new StackPanel();
            panel.Children.Add(_path);
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>
        /// The command runs with the current FilePath as its parameter, whichever of the two is set
        /// first.
        /// </summary>
        public ICommand OpenExplorerCommand
        {
            get => _openExplorer.Command;
            set => _openExplorer.Command = value;
        }

        public ICommand OpenFileCommand
        {
            get => _openFile.Command;
            set => _openFile.Command = value;
        }

        public string FilePath
        {
            get => _path.Text;
            set
            {
                _path.Text = value;
                // Copying the path to both CommandParameters is what lets the command actions
                // receive it; a null path reaches the commands as null.
                _openFile.CommandParameter = value;
                _openExplorer.CommandParameter = value;
            }
        }
    }

    /// <summary>
    /// Shows the product version on error dialogs.
    /// </summary>
    public class VersionControl : UserControl
    {
        private readonly TextBlock _version = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };

        public VersionControl() => Content = _version;

        public string Version
        {
            get => _version.Text;
            set => _version.Text = value;
        }
    }

    /// <summary>
    /// Lists the subjects, recipients and attachments the user is asked to check before sending.
    /// </summary>
    public class ValidationControl : UserControl
    {
        private readonly ItemsControl _subject = NewList();
        private readonly ItemsControl _recipients = NewList();
        private readonly ItemsControl _attachments = NewList();

        public ValidationControl()
        {
            var panel = new StackPanel();
            panel.Children.Add(_subject);
            panel.Children.Add(_recipients);
            panel.Children.Add(_attachments);
            Content = panel;
        }

        public List<ValidationItem> Subject
        {
            // The cast holds because ItemsSource is set only through this setter; before any set
            // the getter returns null.
            get => (List<ValidationItem>)_subject.ItemsSource;
            set => _subject.ItemsSource = value;
        }

        public List<ValidationItem> Recipients
        {
            get => (List<ValidationItem>)_recipients.ItemsSource;
            set => _recipients.ItemsSource = value;
        }

        public List<ValidationItem> Attachments
        {
            get => (List<ValidationItem>)_attachments.ItemsSource;
            set => _attachments.ItemsSource = value;
        }

        /// <summary>
        /// Each list shows a ValidationItem's Text through DisplayMemberPath, so a null or empty
        /// list simply shows nothing.
        /// </summary>
        private static ItemsControl NewList() =>
            new ItemsControl { DisplayMemberPath = nameof(ValidationItem.Text), Margin = new Thickness(0, 4, 0, 4) };
    }
}
