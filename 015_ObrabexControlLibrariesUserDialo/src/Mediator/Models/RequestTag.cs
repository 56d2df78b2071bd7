namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Models
{
    /// <summary>
    /// Describes a DLP tag the user is asked to supply. Every string defaults to empty, so a
    /// RequestTag built with no values still binds without nulls.
    /// </summary>
    public sealed class RequestTag
    {
        /// <summary>
        /// The name of the Dlp Tag being requested.
        /// </summary>
        public string TagName { get; set; } = "";

        /// <summary>
        /// The title of the Dlp Tag being requested.
        /// </summary>
        public string Title { get; set; } = "";
        /// <summary>
        /// Question which will be displayed to the user which if answered will allow them to add their required tag.
        /// </summary>
        public string Question { get; set; } = "";

        /// <summary>
        /// The validation Regex pattern used to validate the answer and determine if an answer box is valid or invalid.
        /// </summary>
        public string ValidationPattern { get; set; } = "";

        /// <summary>
        /// The default answer to a question
        /// </summary>
        public string DefaultAnswer { get; set; } = "";

        /// <summary>
        /// An Optional message with a hint as to what answer is expected for a particular question.
        /// </summary>
        public string Hint { get; set; } = "";
    }
}
