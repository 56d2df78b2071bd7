using Obrabex.ControlLibraries.DialogViews.Data;

namespace Obrabex.ControlLibraries.DialogViews.Data
{
    /// <summary>
    /// Holds the icon, message and title for an information control. All three are set once in the
    /// constructor and are read-only after that.
    /// </summary>
    public class InformationControlData : IInformationControlData
    {
        public InformationControlData(InformationControlIcon icon, string message, string title)
        {
            Icon = icon;
            Message = message;
            Title = title;
        }

        public InformationControlIcon Icon { get; }

        public string Message { get; }

        public string Title { get; }
    }
}
