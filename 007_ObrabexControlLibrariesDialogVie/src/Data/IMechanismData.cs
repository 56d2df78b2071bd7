using System.Collections.Generic;

using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.DialogViews.Data
{
    /// <summary>
    /// Holds the available mechanisms and the panel shown with them.
    /// </summary>
    public interface IMechanismData
    {
        #region Properties

        /// <summary>
        /// All mechanisms the user has access to
        /// </summary>
        IEnumerable<Mechanism> Mechanisms { get; }

        /// <summary>
        /// Informational control data
        /// </summary>
        IInformationControlData InfoPanelData { get; }

        #endregion Properties
    }
}
