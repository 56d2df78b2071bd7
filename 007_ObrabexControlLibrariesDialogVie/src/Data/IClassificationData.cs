using System.Collections.Generic;

using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.DialogViews.Data
{
    /// <summary>
    /// DefaultClassificationId is expected to identify one of the entries in Classifications.
    /// </summary>
    public interface IClassificationData
    {
        #region Properties

        /// <summary>
        /// The valid classifications
        /// </summary>
        IEnumerable<Classification> Classifications { get; }

        /// <summary>
        /// Informational control data
        /// </summary>
        IInformationControlData InfoPanelData { get; }

        /// <summary>
        /// The default classification Id
        /// </summary>
        string DefaultClassificationId { get; }

        #endregion Properties
    }
}
