namespace Obrabex.ControlLibraries.PreviewPane.ViewModels
{
    /// <summary>
    /// Shown when a package cannot be opened.
    /// </summary>
    public class SdxErrorViewModel : SdxBaseViewModel
    {
        private string _message;

        public string Message
        {
            get => _message;
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }
    }
}
