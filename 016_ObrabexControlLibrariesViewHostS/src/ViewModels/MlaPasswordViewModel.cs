/*
 * Holds an editable question and answer, both seeded from IMlaPasswordData, and passes the hint
 * and the read-only flag through from the data unchanged. OK packs the current pair into a new
 * QuestionAndAnswer. Cancel gets the same pair through the base CancelResult.
 */
using System.Text.RegularExpressions;
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Controls;
using Obrabex.ControlLibraries.DialogViews.Data;
using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.ViewHost.ViewModels
{
    /// <summary>
    /// Question (editable unless IsQuestionReadOnly) and answer; OK is offered once the answer is
    /// filled in and matches ValidationPattern, when there is one.
    /// </summary>
    public sealed class MlaPasswordViewModel : ObrabexDialogViewModel<QuestionAndAnswer>
    {
        /// <summary>
        /// Kept so that Hint, IsQuestionReadOnly and ValidationPattern are read from the data each
        /// time rather than copied.
        /// </summary>
        private readonly IMlaPasswordData _data;
        private string _question;
        private string _answer;

        public MlaPasswordViewModel(IConfigureHost configureHost, MlaPassword control, IMlaPasswordData data, IDialogResults<QuestionAndAnswer> handler)
            : base(configureHost, control, handler)
        {
            _data = data;
            _question = data.Question;
            _answer = data.DefaultAnswer;
        }

        public string Question { get => _question; set => Set(ref _question, value); }

        public string Answer { get => _answer; set => Set(ref _answer, value); }

        public string Hint => _data.Hint;

        public bool IsQuestionReadOnly => _data.IsQuestionReadOnly;

        protected override QuestionAndAnswer Result => new QuestionAndAnswer { Question = Question, Answer = Answer };

        /// <summary>
        /// A null or empty answer blocks OK before the pattern is tried, and an empty pattern
        /// accepts any answer. Regex.IsMatch finds a match anywhere in the answer unless the
        /// pattern is anchored. For example, ^\d{4}$ accepts 1234 but rejects 12a4.
        /// </summary>
        protected override bool CanOk() =>
            !string.IsNullOrEmpty(Answer) &&
            (string.IsNullOrEmpty(_data.ValidationPattern) || Regex.IsMatch(Answer, _data.ValidationPattern));
    }
}
