using System.Windows.Controls;

namespace Obrabex.ControlLibraries.UserDialogs.Controls
{
    /// <summary>
    /// Base of the dialog's templated parts; their styles come from this assembly's theme and the branding dictionaries.
    /// </summary>
    public abstract class BrandedControl : Control
    {
    }
}
