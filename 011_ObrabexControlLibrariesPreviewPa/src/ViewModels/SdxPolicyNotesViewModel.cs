/*
 * Holds the policy notes that must be accepted, the notes and answers already accepted, a deny
 * message, and accept and deny commands assigned by outside code. RequiredPolicyNotes,
 * AcceptPolicyCommand and OnDenyMessage raise change notification when replaced.
 * AcceptedPolicyNotes, AcceptedPolicyNoteAnswers and PolicyNoteCount are plain properties.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;


namespace Obrabex.ControlLibraries.PreviewPane.ViewModels
{
    public class SdxPolicyNotesViewModel : SdxBaseViewModel
    {
        private ObservableCollection<SdxPolicyNote> _requiredPolicyNotes;
        private string _onDenyMessage;
        private ICommand _acceptPolicyCommand;
        public ICommand AcceptPolicyCommand
        {
            get => _acceptPolicyCommand;
            set
            {
                _acceptPolicyCommand = value;
                OnPropertyChanged("AcceptPolicyCommand");
            }
        }
        public ICommand DenyPolicyCommand { get; set; }
        public List<SdxPolicyNote> AcceptedPolicyNotes { get; set; }
        public Dictionary<string, string> AcceptedPolicyNoteAnswers { get; set; }
        public ObservableCollection<SdxPolicyNote> RequiredPolicyNotes
        {
            get => _requiredPolicyNotes;
            set
            {
                _requiredPolicyNotes = value;
                OnPropertyChanged("RequiredPolicyNotes");
            }
        }
        public int PolicyNoteCount { get; set; }
        public string OnDenyMessage
        {
            get => _onDenyMessage;
            set
            {
                _onDenyMessage = value;
                OnPropertyChanged("OnDenyMessage");
            }
        }


        /// <summary>
        /// Runs the base Clear first, then empties the existing collections in place rather than
        /// replacing them, so every holder of those instances sees them emptied. Null collections
        /// are skipped. PolicyNoteCount is left unchanged.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            AcceptedPolicyNotes?.Clear();
            AcceptedPolicyNoteAnswers?.Clear();
            RequiredPolicyNotes?.Clear();
            OnDenyMessage = string.Empty;
        }
    }
}
