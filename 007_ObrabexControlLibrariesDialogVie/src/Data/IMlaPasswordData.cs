using System.Collections.Generic;

using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.DialogViews.Data
{
    /// <summary>
    /// MlaPassword reads only InfoPanelData and CapturedMatches. The other values are left to its
    /// template or its host.
    /// </summary>
    public interface IMlaPasswordData
    {
        #region Properties

        /// <summary>
        /// The default answer
        /// </summary>
        string DefaultAnswer { get; }

        /// <summary>
        /// The hint text
        /// </summary>
        string Hint { get; }

        /// <summary>
        /// Informational control data
        /// </summary>
        IInformationControlData InfoPanelData { get; }

        /// <summary>
        /// The question
        /// </summary>
        string Question { get; }

        /// <summary>
        /// The validation pattern to apply
        /// </summary>
        string ValidationPattern { get; }

        /// <summary>
        /// Whether the question is read only
        /// </summary>
        bool IsQuestionReadOnly { get; }

        /// <summary>
        /// The DLP matches that caused the popup
        /// </summary>
        IEnumerable<DlpMatch> CapturedMatches { get; }

        #endregion Properties
    }
}
