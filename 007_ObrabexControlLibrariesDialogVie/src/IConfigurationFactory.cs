/*
 * Maps a dialog configuration value to that dialog's host settings, such as buttons, size and OK
 * text.
 */
using Obrabex.ControlLibraries.DialogViews.Models;

namespace Obrabex.ControlLibraries.DialogViews
{
    public interface IConfigurationFactory
    {
        #region Methods

        IConfigureHost SelectConfiguration(DialogConfigurations config);

       #endregion Methods
    }
}
