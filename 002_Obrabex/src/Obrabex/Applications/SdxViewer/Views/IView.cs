using System;

namespace Obrabex.Applications.SdxViewer.Views
{
    /// <summary>
    /// An view
    /// </summary>
    internal interface IView
    {
        /// <summary>
        /// Shows the dialog.
        /// </summary>
        /// <returns>The DialogResult</returns>
        bool? ShowDialog();

        /// <summary>
        /// Configures the dependencies.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        void ConfigureDependancies(Action<object> configuration);
    }
}
