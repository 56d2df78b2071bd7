using System.Collections.Generic;

using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.DialogViews.Data
{
    /// <summary>
    /// Adds the DLP matches that triggered the prompt to the classification data.
    /// </summary>
    public interface IEncryptionData : IClassificationData
    {
        #region Properties

        /// <summary>
        /// The DLP matches that caused the popup
        /// </summary>
        IEnumerable<DlpMatch> CapturedMatches { get; }

        #endregion Properties
    }
}
