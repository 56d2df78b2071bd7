/*
 * Validates the answer on every text change: the handler recomputes IsValid, shows or hides the
 * hint, passes the new text to AnswerUpdated and raises PropertyChanged for IsValid, in that
 * order. IsValid is not stored but evaluated each time it is read.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using Obrabex.ControlLibraries.UserDialogs.AutomationPeers;

namespace Obrabex.ControlLibraries.UserDialogs.Controls
{
    /// <summary>
    /// A question (editable unless IsQuestionReadOnly) and the user's answer, which must be given and match ValidationPattern.
    /// The hint shows while the answer is not valid.
    /// </summary>
    public class QuestionAndAnswerControl : UserControl, IValidateControl
    {
        private readonly TextBox _question = new TextBox { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 4) };
        /// <summary>
        /// AcceptsReturn allows multi-line answers, and the line breaks are part of the text the
        /// pattern is matched against.
        /// </summary>
        private readonly TextBox _answer = new TextBox { TextWrapping = TextWrapping.Wrap, AcceptsReturn = true, MinHeight = 40 };
        private readonly TextBlock _hint = new TextBlock { TextWrapping = TextWrapping.Wrap, Visibility = Visibility.Collapsed };

        public QuestionAndAnswerControl()
        {
            _answer.TextChanged += (sender, args) =>
            {
                // The hint is refreshed only here, so changing ValidationPattern does not update
                // it until the answer text next changes; setting Answer from code also runs this
                // handler.
                ShowHint = IsValid ? Visibility.Collapsed : Visibility.Visible;
                AnswerUpdated?.Invoke(Answer);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsValid)));
            };
            var panel = new StackPanel();
            panel.Children.Add(_question);
            panel.Children.Add(_answer);
            panel.Children.Add(_hint);
            Content = panel;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsQuestionReadOnly
        {
            get => _question.IsReadOnly;
            set => _question.IsReadOnly = value;
        }

        public string Question
        {
            get => _question.Text;
            set => _question.Text = value;
        }

        public string Answer
        {
            get => _answer.Text;
            set => _answer.Text = value;
        }

        public string Hint
        {
            get => _hint.Text;
            set => _hint.Text = value;
        }

        public Visibility ShowHint
        {
            get => _hint.Visibility;
            set => _hint.Visibility = value;
        }

        public string ValidationPattern { get; set; } = "";

        public Action<string> AnswerUpdated { get; set; }

        public bool IsValid => IsAnswerValid();

        /// <summary>
        /// Whitespace-only answers always fail, and an empty pattern skips the regex. Example: with
        /// pattern ^\d+$, "12" is valid and "ab" is not. Without anchors, Regex.IsMatch accepts a
        /// match anywhere in the answer, and an invalid pattern throws ArgumentException.
        /// </summary>
        public bool IsAnswerValid() =>
            !string.IsNullOrWhiteSpace(Answer)
            && (string.IsNullOrEmpty(ValidationPattern) || Regex.IsMatch(Answer, ValidationPattern));

        protected override AutomationPeer OnCreateAutomationPeer() => new QuestionAndAnswerAutomationPeers(this);
    }
}
