using Obrabex.ControlLibraries.DialogViews.Data;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
	/// <summary>
	/// Data class for use in an error dialog.
	/// </summary>
    public class ErrorDialogData : IErrorDialogData
    {
        public string Version { get; set; }
        public IInformationControlData InfoPanelData { get; set; }
    }
}
