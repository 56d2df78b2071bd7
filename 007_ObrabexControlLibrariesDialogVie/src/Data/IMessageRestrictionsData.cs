using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.DialogViews.Data
{
    /// <summary>
    /// Holds one restriction value and the panel shown with it.
    /// </summary>
    public interface IMessageRestrictionsData
    {
        #region Properties

        /// <summary>
        /// Message expiry value
        /// </summary>
        MessageRestriction MessageRestriction { get; }

        /// <summary>
        /// Informational control data
        /// </summary>
        IInformationControlData InfoPanelData { get; }


        #endregion Properties
    }
}
