namespace Obrabex.ControlLibraries.PreviewPane.ViewModels
{
    /// <summary>
    /// Base of the preview state view models: change notification and a reset before reuse.
    /// </summary>
    public abstract class SdxBaseViewModel : PreviewPaneViewModel
    {
        public virtual void Clear()
        {
        }
    }
}
