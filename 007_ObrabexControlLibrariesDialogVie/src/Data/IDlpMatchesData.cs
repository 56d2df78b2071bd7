/*
 * Extends the classification data with DLP matches, adding them to the classifications, default Id
 * and info panel data.
 */
using System.Collections.Generic;

using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.DialogViews.Data
{
    public interface IDlpMatchesData : IClassificationData
    {
        #region Properties

        /// <summary>
        /// The dlp matches
        /// </summary>
        IEnumerable<DlpMatch> Matches { get; }

        #endregion Properties
    }
}
