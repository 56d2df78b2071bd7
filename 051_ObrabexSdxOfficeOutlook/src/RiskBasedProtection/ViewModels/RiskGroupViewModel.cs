using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using Obrabex.Sdx.Server.Utilities;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection.ViewModels
{
    /// <summary>
    ///     Represents an Opinion risk group
    /// </summary>
    internal sealed class RiskGroupViewModel : ViewModelBase
    {
        private bool _hasHiddenRecipients;

        /// <summary>
        /// Initializes a new instance of the <see cref="RiskGroupViewModel"/> class.
        /// </summary>
        public RiskGroupViewModel()
        {
            HiddenRecipients = new List<RiskGroupRecipientViewModel>();
            Recipients = new ObservableCollection<RiskGroupRecipientViewModel>();
            // The can-execute state is taken from the flag value at construction, while it is
            // still false; the command does not follow later changes to the flag.
            ShowAllRecipientsCommand = new RelayCommand(MergeHiddenRecipients, HasHiddenRecipients);
        }

        /// <summary>
        /// Gets or sets the color of the risk group.
        /// </summary>
        public SolidColorBrush Color { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has hidden recipients.
        /// </summary>
        public bool HasHiddenRecipients
        {
            get => _hasHiddenRecipients;
            set
            {
                // Notifies only on a real change, so repeated sets of the same value raise no
                // event.
                if (_hasHiddenRecipients != value)
                {
                    _hasHiddenRecipients = value;
                    RaisePropertyChanged("HasHiddenRecipients");
                }
            }
        }

        /// <summary>
        /// Gets or sets the hidden recipients.
        /// </summary>
        public IList<RiskGroupRecipientViewModel> HiddenRecipients { get; set; }
        
        /// <summary>
        /// Gets or sets the recipients.
        /// </summary>
        public ObservableCollection<RiskGroupRecipientViewModel> Recipients { get; set; }

        /// <summary>
        /// Gets the command that shows all recipients.
        /// </summary>
        public ICommand ShowAllRecipientsCommand { get; private set; }

        /// <summary>
        /// Gets or sets the number of recipients that should be displayed.
        /// </summary>
        public int DisplayCount { get; set; }

        /// <summary>
        /// Gets or sets the text.
        /// </summary>
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the tooltip.
        /// </summary>
        public string ToolTip { get; set; }


        /// <summary>
        /// Removes a recipient matching the email address from the risk group.
        /// </summary>
        /// <param name="email">The email to match.</param>
        public void RemoveRecipient(string email)
        {
            // Visible recipients are tried first; the hidden list is searched only when no visible
            // match was removed. Only the first match is removed, so a duplicate address needs
            // another call.
            if (!RemoveFromRecipients(email))
            {
                RemoveFromHiddenRecipients(email);
            }
        }

        private bool RemoveFromRecipients(string email)
        {
            var recipientToRemove = Recipients.FirstOrDefault(e => e.EmailAddress == email);
            return recipientToRemove != null && Recipients.Remove(recipientToRemove);
        }

        private bool RemoveFromHiddenRecipients(string email)
        {
            var removed = false;
            var hiddenRecipientsToRemove = HiddenRecipients.FirstOrDefault(e => e.EmailAddress == email);
            if (hiddenRecipientsToRemove != null)
            {
                removed = HiddenRecipients.Remove(hiddenRecipientsToRemove);
                if (removed)
                {
                    // Removing the last hidden recipient clears the flag so the expand option can
                    // disappear.
                    HasHiddenRecipients = HiddenRecipients.Any();
                }
            }

            return removed;
        }

        private void MergeHiddenRecipients()
        {
            // Hidden recipients are appended after the visible ones in their original order, each
            // raising a collection change.
            HiddenRecipients.ForEach(h => Recipients.Add(h));
            HiddenRecipients.Clear();

            HasHiddenRecipients = false;
        }
    }
}
