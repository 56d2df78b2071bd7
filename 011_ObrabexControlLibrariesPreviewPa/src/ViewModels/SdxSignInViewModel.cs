/*
 * Adds no members; its type alone picks SignInTemplate in SwitchContentViewTemplateSelector.
 */
using Obrabex.ControlLibraries.StandardControls;

namespace Obrabex.ControlLibraries.PreviewPane.ViewModels
{
    public class SdxSignInViewModel : SdxBaseViewModel
    {
    }
}
