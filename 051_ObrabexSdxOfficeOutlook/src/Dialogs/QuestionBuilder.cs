using Obrabex.ControlLibraries.DynamicTextControl;
using System;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    /// <summary>
    /// A leading "*" marks a question the user may edit. The star is removed before display, and a
    /// bare "*" or empty question shows a watermark instead.
    /// </summary>
    internal sealed class QuestionBuilder : IQuestionBuilder
    {
        /// <summary>
        /// Creates user friendly email password question, which doesn't start with *(indicates what is private password)
        /// </summary>
        public string BuildQuestion( string question )
        {
            if ( string.IsNullOrEmpty( question ) || question.StartsWith( "*" ) )
            {
                // For example, "* Pet name" is returned as "Pet name", while "*" returns the
                // watermark.
                return string.IsNullOrEmpty( question ) || question == "*"
                       ? FileReaderCache.ObrabexFileReader[ "MlaPasswordQuestionWatermark" ]
                       : question.Substring( 1 )
                                 .Trim();
            }

            return question;
        }

        /// <summary>
        /// Indicates that the question is read only, unless it is empty or starts with *.
        /// </summary>
        public bool IsQuestionReadOnly( string question )
        {
            if ( string.IsNullOrEmpty( question ) || question.StartsWith( "*" ) )
            {
                return false;
            }

            return true;
        }
    }
}
