using System.Collections.Generic;

using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.DialogViews.Data
{
    /// <summary>
    /// Holds the items that need confirmation, together with the panel shown above them.
    /// </summary>
    public interface IConfirmSendData
    {
        #region Properties

        /// <summary>
        /// The data models to display
        /// </summary>
        IEnumerable<Confirm> ConfirmSends { get; }

        /// <summary>
        /// Informational control data
        /// </summary>
        IInformationControlData InfoPanelData { get; }

        #endregion Properties
    }
}
