namespace Obrabex.ControlLibraries.PreviewPane.ViewModels
{
    /// <summary>
    /// An encrypted package not opened yet; it exists so the template selector can pick its template by type.
    /// </summary>
    public class SdxEncryptedViewModel : SdxBaseViewModel
    {
    }
}
