/*
 * Backs the loading screen with one notifying StatusText, which starts as the text stored under
 * "WpfLoadingSecureEmail" in FileReaderCache.ObrabexFileReader.
 */
using Obrabex.ControlLibraries.DynamicTextControl;

namespace Obrabex.ControlLibraries.PreviewPane.ViewModels
{
    public class SdxLoadingViewModel : SdxBaseViewModel
    {
        public string StatusText 
        {
            get => _statusText;
            set
            {
                _statusText = value;
                OnPropertyChanged("StatusText");
            }
        } 
        private string _statusText = FileReaderCache.ObrabexFileReader["WpfLoadingSecureEmail"];
    }
}
