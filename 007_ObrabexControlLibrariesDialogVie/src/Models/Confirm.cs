using System.ComponentModel;

namespace Obrabex.ControlLibraries.DialogViews.Models
{
    /// <summary>
    /// One recipient, attachment or subject the user must tick in ConfirmSend before sending.
    /// </summary>
    public class Confirm : INotifyPropertyChanged
    {
        private bool _confirmed;

        public string Recipients { get; set; }

        public string Attachments { get; set; }

        public string Subject { get; set; }

        public bool Confirmed
        {
            get => _confirmed;
            set
            {
                _confirmed = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Confirmed)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
