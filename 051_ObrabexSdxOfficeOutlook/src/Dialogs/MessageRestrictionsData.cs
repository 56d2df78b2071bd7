using Obrabex.ControlLibraries.DialogViews.Data;
using MessageRestrictionsModel = Obrabex.ControlLibraries.DialogViews.Models.MessageRestriction;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
	/// <summary>
	/// Data class for use in a message restrictions dialog.
	/// </summary>
    internal class MessageRestrictionsData : IMessageRestrictionsData
    {
        public MessageRestrictionsModel MessageRestriction { get; set; }
        public IInformationControlData InfoPanelData { get; set; }
    }
}
