/*
 * Holds the state of a request-access screen: a request message, a notify-on-response choice, the
 * request state, a response text and a completion text, with RequestAccessCommand assigned by
 * outside code. Every setter stores its value and raises change notification under its own name,
 * even when the value is unchanged.
 */
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.Libraries.Packages.Models;

namespace Obrabex.ControlLibraries.PreviewPane.ViewModels
{
    public class SdxRequestAccessViewModel : SdxBaseViewModel
    {
        public System.Windows.Input.ICommand RequestAccessCommand { get; set; }

        private string _requestAccessMessage;
        /// <summary>
        /// Starts as true, so the notify option is on until something clears it.
        /// </summary>
        private bool _notifyOnResponse = true;
        public string RequestAccessMessage
        {
            get => _requestAccessMessage;
            set
            {
                _requestAccessMessage = value;
                OnPropertyChanged("RequestAccessMessage");
            }
        }

        private string _requestAccessResponse;
        private string _completeText;
        /// <summary>
        /// Holds the enum's zero value until first assigned.
        /// </summary>
        private AccessRequestState _accessRequestState;

        public AccessRequestState AccessRequestState
        {
            get => _accessRequestState;
            set
            {
                _accessRequestState = value;
                OnPropertyChanged("AccessRequestState");
            }
        }

        public bool NotifyOnResponse
        {
            get => _notifyOnResponse;
            set
            {
                _notifyOnResponse = value;
                OnPropertyChanged("NotifyOnResponse");
            }
        }

        public string RequestAccessResponse
        {
            get => _requestAccessResponse;
            set
            {
                _requestAccessResponse = value;
                OnPropertyChanged("RequestAccessResponse");
            }
        }

        public string CompleteText
        {
            get => _completeText;
            set
            {
                _completeText = value;
                OnPropertyChanged("CompleteText");
            }
        }
    }
}
