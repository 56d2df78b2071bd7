/*
 * Holds what the view shows for one opened message: subject, body, sender, To and Cc recipients,
 * attachments, access flags, validity and message state. It also carries attachment and copy
 * commands that outside code assigns. Every property setter raises change notification under its
 * own name. Clear resets the message-specific values so the instance can be reused, emptying the
 * three collections in place. SecureAccess and RestrictedAccess read and write one shared backing
 * field.
 */
using System;
using System.Collections.ObjectModel;
using Obrabex.ControlLibraries.PreviewPane.Models;

namespace Obrabex.ControlLibraries.PreviewPane.ViewModels
{
    public class SdxViewMessageViewModel : SdxBaseViewModel
    {
        /// <summary>
        /// Created at construction so Clear can empty them. They stay non-null unless a setter
        /// replaces them with null.
        /// </summary>
        private ObservableCollection<SdxPreviewRecipient> _toRecipients = new ObservableCollection<SdxPreviewRecipient>();
        private ObservableCollection<SdxPreviewRecipient> _ccRecipients = new ObservableCollection<SdxPreviewRecipient>();
        private ObservableCollection<SdxPreviewAttachment> _attachments = new ObservableCollection<SdxPreviewAttachment>();
        private bool _canExtractFiles;
        private bool _restrictedAccess;
        private bool _showSettings;
        private bool _isLftPackage;
        private bool _verified;
        private bool _disposeWebBrowser;
        private DateTime? _validUntil;
        private DateTime? _messageStateExecutionTime;
        private string _subject;
        private string _messageBody;
        private string _mediaLabel;
        private string _charSet;  // "US-ASCII", "UTF-8", ...
        private SdxPreviewRecipient _fromAddress;
        private DateTime _received;
        private MessageState _messageState;  // This defines the state of the message, Default i.e.(Message State, Warning i.e.(Time limit left), ViewOnceDownloaded, etc) 


        public System.Windows.Input.ICommand OpenAttachmentCommand { get; set; }
        public System.Windows.Input.ICommand SaveAttachmentCommand { get; set; }
        public System.Windows.Input.ICommand SaveAttachmentToWorkspaceCommand { get; set; }
        public System.Windows.Input.ICommand DownloadAttachmentCommand { get; set; }
        public System.Windows.Input.ICommand CancelDownloadAttachmentCommand { get; set; }
        public System.Windows.Input.ICommand CopyCommand { get; set; }
        public System.Windows.Input.ICommand PreviewAttachmentCommand { get; set; }
        public System.Windows.Input.ICommand ShowAttachmentInExplorerCommand { get; set; }

        /// <summary>
        /// Does not call base.Clear. To, Cc and Attachments must be non-null here. MessageBody,
        /// MediaLabel, CharSet, ShowSettings, Verified, ValidUntil and Received keep their previous
        /// values.
        /// </summary>
        public override void Clear()
        {
            Subject = null;
            Sender = null;
            To.Clear();
            Cc.Clear();
            Attachments.Clear();

            CanExtractFiles = false;
            // Also clears RestrictedAccess, because both use _restrictedAccess. Only
            // "SecureAccess" is notified.
            SecureAccess = false;
            MessageStateExecutionTime = null;
            MessageState = MessageState.Default;
            IsLftPackage = false;
            DisposeWebBrowser = false;
        }

        public string Subject
        {
            get => _subject;
            set
            {
                _subject = value;
                OnPropertyChanged("Subject");
            }
        }

        public string MediaLabel
        {
            get => _mediaLabel;
            set
            {
                _mediaLabel = value;
                OnPropertyChanged("MediaLabel");
            }
        }

        public string MessageBody
        {
            get => _messageBody;
            set
            {
                _messageBody = value;
                OnPropertyChanged("MessageBody");
            }
        }

        public string CharSet
        {
            get => _charSet;
            set
            {
                _charSet = value;
                OnPropertyChanged("CharSet");
            }
        }

        public bool CanExtractFiles
        {
            get => _canExtractFiles;
            set
            {
                _canExtractFiles = value;
                OnPropertyChanged("CanExtractFiles");
            }
        }

        public bool ShowSettings
        {
            get => _showSettings;
            set
            {
                _showSettings = value;
                OnPropertyChanged("ShowSettings");
            }
        }

        public bool RestrictedAccess
        {
            get => _restrictedAccess;
            set
            {
                _restrictedAccess = value;
                OnPropertyChanged("RestrictedAccess");
            }
        }

        public bool IsLftPackage
        {
            get => _isLftPackage;
            set
            {
                _isLftPackage = value;
                OnPropertyChanged("IsLftPackage");
            }
        }

        public SdxPreviewRecipient Sender
        {
            get => _fromAddress;
            set
            {
                _fromAddress = value;
                OnPropertyChanged("Sender");
            }
        }

        public ObservableCollection<SdxPreviewRecipient> To
        {
            get => _toRecipients;
            set
            {
                _toRecipients = value;
                OnPropertyChanged("To");
            }
        }

        public ObservableCollection<SdxPreviewRecipient> Cc
        {
            get => _ccRecipients;
            set
            {
                _ccRecipients = value;
                OnPropertyChanged("Cc");
            }
        }

        public ObservableCollection<SdxPreviewAttachment> Attachments
        {
            get => _attachments;
            set
            {
                _attachments = value;
                OnPropertyChanged("Attachments");
            }
        }

        public DateTime Received
        {
            get => _received;
            // ToLocalTime shifts Utc and Unspecified values by the local offset and leaves Local
            // values as they are. For example, 12:00 UTC on a machine at +02:00 is stored as
            // 14:00.
            set
            {
                // Stored as local time for display.
                _received = value.ToLocalTime();
                OnPropertyChanged("Received");
            }
        }

        /// <summary>
        /// Shares _restrictedAccess with RestrictedAccess, so setting either changes both. Each
        /// setter raises only its own property name.
        /// </summary>
        public bool SecureAccess
        {
            get => _restrictedAccess;

            set
            {
                _restrictedAccess = value;
                OnPropertyChanged("SecureAccess");
            }
        }

        public bool Verified
        {
            get => _verified;

            set
            {
                _verified = value;
                OnPropertyChanged("Verified");
            }
        }

        public DateTime? ValidUntil
        {
            get => _validUntil;

            set
            {
                _validUntil = value;
                OnPropertyChanged("ValidUntil");
            }
        }

        public MessageState MessageState
        {
            get => _messageState;

            set
            {
                _messageState = value;
                OnPropertyChanged("MessageState");
            }
        }
        public DateTime? MessageStateExecutionTime
        {
            get => _messageStateExecutionTime;
            set
            {
                _messageStateExecutionTime = value;
                OnPropertyChanged("MessageStateExecutionTime");
            }
        }

        public bool DisposeWebBrowser
        {
            get => _disposeWebBrowser;

            set
            {
                _disposeWebBrowser = value;
                OnPropertyChanged("DisposeWebBrowser");
            }
        }
    }
}
