/*
 * Tests run prompt view models' commands directly and read what each hands to its IDialogResults
 * handler. Handler records which callback ran and keeps the last result; the data classes supply
 * only the fields the view models read, with null info panels. Each view model gets the same
 * Configuration host and a null control. The static constructor absorbs the first failing load of
 * a control type before any test names a view model's constructor.
 */
using System;
using System.Collections.Generic;
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Data;
using Obrabex.ControlLibraries.DialogViews.Models;
using Obrabex.ControlLibraries.ViewHost.ViewModels;
using Xunit;

namespace Obrabex.ControlLibraries.ViewHost.Tests
{
    // The hosted WPF controls cannot be built under Mono; these prompts take their result from the
    // view model alone, so the control is left null.
    public class PromptViewModelTests
    {
        /// <summary>
        /// Calls lists callbacks in order; Result holds only the most recent value handed over.
        /// </summary>
        private sealed class Handler<T> : IDialogResults<T>
        {
            public readonly List<string> Calls = new List<string>();
            public T Result;
            public void OkClick(T result) { Calls.Add("ok"); Result = result; }
            public void CancelClick(T result) { Calls.Add("cancel"); Result = result; }
        }

        private sealed class RestrictionsData : IMessageRestrictionsData
        {
            public MessageRestriction MessageRestriction { get; set; }
            public IInformationControlData InfoPanelData => null;
        }

        private sealed class MlaData : IMlaPasswordData
        {
            public string DefaultAnswer { get; set; }
            public string Hint => null;
            public IInformationControlData InfoPanelData => null;
            public string Question { get; set; }
            public string ValidationPattern { get; set; }
            public bool IsQuestionReadOnly => false;
            public IEnumerable<DlpMatch> CapturedMatches => null;
        }

        /// <summary>
        /// One host built with "OK" is shared by every test.
        /// </summary>
        private static readonly IConfigureHost Host = new Configuration("OK");

        static PromptViewModelTests()
        {
            // Mono fails only the first load of a WPF control type (PresentationFramework is absent
            // here); take that failure before the tests name the view models' constructors.
            try { LoadControlType(); }
            catch (System.IO.IOException) { }
        }

        /// <summary>
        /// Reading TypeHandle forces the control type to load; GetHashCode only gives the
        /// expression a use.
        /// </summary>
        private static void LoadControlType() => typeof(DialogViews.Controls.MlaPassword).TypeHandle.GetHashCode();

        [Fact]
        public void Ok_hands_the_edited_restriction_to_the_handler()
        {
            var original = new MessageRestriction { IsNotAfterEnabled = false };
            var handler = new Handler<MessageRestriction>();
            var viewModel = new MessageRestrictionsViewModel(Host, null, new RestrictionsData { MessageRestriction = original }, handler);

            // The view model is edited after construction; the asserts below show Ok hands over
            // the new values while the original object keeps IsNotAfterEnabled false.
            viewModel.IsNotAfterEnabled = true;
            viewModel.NotAfter = new DateTime(2030, 1, 2);
            viewModel.OkCommand.Execute(null);

            Assert.Equal(new[] { "ok" }, handler.Calls);
            Assert.True(handler.Result.IsNotAfterEnabled);
            Assert.Equal(new DateTime(2030, 1, 2), handler.Result.NotAfter);
            Assert.False(original.IsNotAfterEnabled);
        }

        [Fact]
        public void Cancel_hands_back_the_restriction_unchanged()
        {
            var original = new MessageRestriction();
            var handler = new Handler<MessageRestriction>();
            var viewModel = new MessageRestrictionsViewModel(Host, null, new RestrictionsData { MessageRestriction = original }, handler);

            viewModel.IsNotBeforeEnabled = true;
            viewModel.CancelCommand.Execute(null);

            Assert.Equal(new[] { "cancel" }, handler.Calls);
            // Cancel hands back the very instance passed in, even though IsNotBeforeEnabled was
            // changed on the view model.
            Assert.Same(original, handler.Result);
        }

        [Fact]
        public void Warning_reports_true_on_ok_and_false_on_cancel()
        {
            var handler = new Handler<bool>();
            // The same view model is used for both commands, so Result first becomes true and is
            // then overwritten with false.
            var viewModel = new ObrabexWarningDialogViewModel(Host, null, null, handler);

            viewModel.OkCommand.Execute(null);
            Assert.True(handler.Result);
            viewModel.CancelCommand.Execute(null);
            Assert.False(handler.Result);
        }

        [Theory]
        [InlineData(null, "", false)]
        [InlineData(null, "anything", true)]
        [InlineData("^[0-9]{4}$", "12a4", false)]
        [InlineData("^[0-9]{4}$", "1234", true)]
        public void Mla_password_ok_needs_an_answer_matching_the_pattern(string pattern, string answer, bool canOk)
        {
            var handler = new Handler<QuestionAndAnswer>();
            // DefaultAnswer "x" is replaced by the Answer set in the initializer, so CanExecute
            // depends only on the row's answer.
            var viewModel = new MlaPasswordViewModel(Host, null, new MlaData { ValidationPattern = pattern, DefaultAnswer = "x" }, handler)
            {
                Answer = answer
            };

            Assert.Equal(canOk, viewModel.OkCommand.CanExecute(null));
        }

        [Fact]
        public void Mla_password_ok_hands_question_and_answer_to_the_handler()
        {
            var handler = new Handler<QuestionAndAnswer>();
            // The question is changed afterwards and the answer is never set, so the handler gets
            // "Project?" with the default answer "none".
            var viewModel = new MlaPasswordViewModel(Host, null, new MlaData { Question = "Reason?", DefaultAnswer = "none" }, handler);

            viewModel.Question = "Project?";
            viewModel.OkCommand.Execute(null);

            Assert.Equal(("Project?", "none"), (handler.Result.Question, handler.Result.Answer));
        }
    }
}
