using Obrabex.ControlLibraries.DialogViews.Data;
using Obrabex.ControlLibraries.DialogViews.Models;
using System.Collections.Generic;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    /// <summary>
    /// This is the data class for confirm send and implements the Data Interface 
    /// </summary>
    public class ConfirmSendData : IConfirmSendData
    {
        /// <summary>
        /// Holds the items to confirm and the information panel shown by the confirm send dialog.
        /// </summary>
        public ConfirmSendData(IEnumerable<Confirm> confirmSends, IInformationControlData infoPanelData)
        {
            ConfirmSends = confirmSends;
            InfoPanelData = infoPanelData;
        }
        public IEnumerable<Confirm> ConfirmSends { get; }

        /// <summary>
        /// The data Item
        /// </summary>
        public IInformationControlData InfoPanelData { get; }
    }
}
