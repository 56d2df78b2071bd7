namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Models
{
    /// <summary>
    /// Question, answer and validation data for a question dialog. Every string defaults to empty.
    /// </summary>
    public sealed class QuestionAnswerInfo
    {
        /// <summary>
        /// Question which will be displayed to the user which if answered will allow them to send their message.
        /// </summary>
        public string Question { get; set; } = "";

        /// <summary>
        /// Indicates if the question should be editable.
        /// </summary>
        public bool IsQuestionReadOnly { get; set; }

        /// <summary>
        /// The answer to a question
        /// </summary>
        public string Answer { get; set; } = "";

        /// <summary>
        /// The validation Regex pattern used to validate the answer and determine if an answer box is valid or invalid.
        /// </summary>
        public string ValidationPattern { get; set; } = "";

        /// <summary>
        /// An Optional message with a hint as to what answer is expected for a particular question.
        /// </summary>
        public string Hint { get; set; } = "";
    }
}
