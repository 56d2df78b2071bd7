using System.Collections.Generic;
using Obrabex.ControlLibraries.DialogViews.Data;
using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
	/// <summary>
	/// Data class for use in a mechanism dialog
	/// </summary>
    internal class MechanismData : IMechanismData
    {
        public IEnumerable<Mechanism> Mechanisms { get; set; }
        public IInformationControlData InfoPanelData { get; set; }
    }
}
