using System.ComponentModel;

namespace Obrabex.ControlLibraries.PreviewPane.ViewModels
{
    /// <summary>
    /// What every view the pane shows shares: ShouldShowMessage is true while the cursor is over the pane.
    /// </summary>
    public abstract class PreviewPaneViewModel : INotifyPropertyChanged
    {
        private bool _shouldShowMessage;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool ShouldShowMessage
        {
            get => _shouldShowMessage;
            set
            {
                if (_shouldShowMessage != value)
                {
                    _shouldShowMessage = value;
                    OnPropertyChanged("ShouldShowMessage");
                }
            }
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
