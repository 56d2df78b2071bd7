using System.Windows;

namespace Obrabex.ControlLibraries.DialogViews
{
    /// <summary>
    /// The hosting window reads these values for its buttons and its size. OkText is the only value
    /// a caller can set.
    /// </summary>
    public interface IConfigureHost
    {
        #region Properties

        /// <summary>
        /// Whether or not to display the ok button
        /// </summary>
        bool ShowOk { get; }

        /// <summary>
        /// Whether or not to display the cancel button
        /// </summary>
        bool ShowCancel { get; }

        /// <summary>
        /// The window width
        /// </summary>
        int WindowWidth { get; }

        /// <summary>
        /// The window  height
        /// </summary>
        int WindowHeight { get; }

        /// <summary>
        /// The text to put on the ok button
        /// </summary>
        string OkText { get; set; }

        #endregion Properties
    }
}
