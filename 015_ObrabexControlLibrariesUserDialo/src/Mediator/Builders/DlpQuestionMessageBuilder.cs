/*
 * Builds a DlpQuestionMessage by filling its QuestionAnswerInfo (question text with a read-only
 * flag, answer, validation pattern and hint). Build then copies the shared fields from the common
 * builder supplied through WithCommonBuilder.
 */
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    public sealed class DlpQuestionMessageBuilder : IRequireCommonMessageBuilder<DlpQuestionMessageBuilder>
    {
        private DialogCommonMessageBuilder _builder;
        private readonly DlpQuestionMessage _message = new DlpQuestionMessage();
        
        private DlpQuestionMessageBuilder() { }
        
        public DlpQuestionMessageBuilder WithCommonBuilder(DialogCommonMessageBuilder messageBuilder)
        {
            _builder = messageBuilder ?? DialogCommonMessageBuilder.Create();
            return this;
        }
        
        public static IRequireCommonMessageBuilder<DlpQuestionMessageBuilder> Create()
        {
            return new DlpQuestionMessageBuilder();
        }

        /// <summary>
        /// Sets the question text and its read-only flag together, so a later call replaces both.
        /// </summary>
        public DlpQuestionMessageBuilder WithQuestion(string question, bool readOnly)
        {
            _message.QuestionAnswerInfo.Question = question ?? "";
            _message.QuestionAnswerInfo.IsQuestionReadOnly = readOnly;
            return this;
        }
        
        public DlpQuestionMessageBuilder WithAnswer(string answer)
        {
            _message.QuestionAnswerInfo.Answer = answer ?? "";
            return this;
        }

        public DlpQuestionMessageBuilder WithValidationPattern(string validationPattern)
        {
            // The pattern is kept as text only; nothing here compiles or tests it, so it passes to
            // the message as given.
            _message.QuestionAnswerInfo.ValidationPattern = validationPattern ?? "";
            return this;
        }

        public DlpQuestionMessageBuilder WithHint(string hint)
        {
            _message.QuestionAnswerInfo.Hint = hint ?? "";
            return this;
        }

        public DlpQuestionMessage Build()
        {
            // Call WithCommonBuilder first, as _builder starts null.
            _builder.Build(_message);
            return _message;
        }
    }
}
