using Obrabex.ControlLibraries.DialogViews.Data;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    /// <summary>
    /// Wrapper for Information control display
    /// </summary>
    public class InformationControlData : IInformationControlData
    {
        /// <summary>
        /// Initializes information control with empty data
        /// </summary>
        public InformationControlData( )
        {

        }

        /// <summary>
        /// Initializes information control with message
        /// </summary>
        /// <param name="message">Message that the control displays</param>
        public InformationControlData( string message )
        {
            Message = message;
        }

        public InformationControlData( InformationControlIcon icon, string message, string title )
        {
            Icon = icon;
            Message = message;
            Title = title;
        }

        public InformationControlIcon Icon { get; set; }

        /// <summary>
        /// Gets/sets the message that information control displays
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets/sets the title that information control displays
        /// </summary>
        public string Title { get; set; }
    }

}
