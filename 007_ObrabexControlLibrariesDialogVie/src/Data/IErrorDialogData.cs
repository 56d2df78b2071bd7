/*
 * Groups the info panel data for an error dialog with a version string.
 */
using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.DialogViews.Data
{
    public interface IErrorDialogData
    {
        #region Properties

        IInformationControlData InfoPanelData { get; }
        
        string Version { get; }

        #endregion Properties
    }
}
