/*
 * Backs the package preview view with bindable state and commands, and relays attachment work
 * through the messenger. Save, save-all, advanced-save and open requests from the view become
 * request messages. Response messages that come back through the messenger are passed to the
 * matching response commands. Setting PackageResult broadcasts a PackageDecryptedMessage, and
 * Reply later reads that decrypted package to build an outgoing mail. The owner must assign
 * RequestPropertiesMessage before the properties command runs.
 */
using Obrabex.Applications.SdxViewer.Context;
using Obrabex.Applications.SdxViewer.Messages;
using Obrabex.Applications.SdxViewer.Models;
using Obrabex.Applications.SdxViewer.Services;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.PreviewPane.Events;
using Obrabex.Libraries.Packages.Attachments;
using Obrabex.Libraries.Packages.Models;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using Application = System.Windows.Application;

namespace Obrabex.Applications.SdxViewer.ViewModels
{
    public sealed class SdxPreviewViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The same messenger both sends the request messages and delivers the response messages,
        /// and its registrations use this instance as the recipient.
        /// </summary>
        private readonly IMessenger _messenger;
        private readonly IOutlookMailProvider _outlookMailProvider;

        private string _pathToPackage;
        private Visibility _replyVisibility = Visibility.Collapsed;
        private Visibility _replyAllVisibility = Visibility.Collapsed;
        private Visibility _retryVisibility;
        private Visibility _propertiesVisibility;
        private string _mediaLabel;
        private PackageResult _packageResult;
        private ClassificationPolicy _classificationPolicy;

        public ICommand ReplyAllPressed { get; set; }
        public ICommand ReplyPressed { get; set; }
        public ICommand RetryPressed { get; set; }
        public ICommand ShowPropertiesPressed { get; set; }
        public ICommand SaveAllAttachmentRequestCommand { get; set; }
        public ICommand SaveAttachmentRequestCommand { get; set; }
        public ICommand SaveAllAttachmentResponseCommand { get; set; }
        public ICommand SaveAttachmentResponseCommand { get; set; }
        public ICommand CopyAttachmentResponseCommand { get; set; }
        public ICommand SaveAdvancedPackageRequestCommand { get; set; }
        public ICommand SaveAdvancedPackageResponseCommand { get; set; }
        /// <summary>
        /// ShowPropertiesWindow calls this delegate without a null check, so it must be assigned
        /// before ShowPropertiesPressed executes.
        /// </summary>
        internal Func<ShowPropertiesMessage> RequestPropertiesMessage { get; set; }

        internal SdxPreviewViewModel(IStartupContext<SdxPreviewModel> context, IMessenger messenger, IOutlookMailProvider outlookMailProvider)
        {
            _messenger = messenger;
            _outlookMailProvider = outlookMailProvider;

            ShowPropertiesPressed = new RelayCommand(ShowPropertiesWindow);

            ReplyPressed = new RelayCommand(() => Reply(false));
            ReplyAllPressed = new RelayCommand(() => Reply(true));

            SaveAllAttachmentRequestCommand = new RelayCommand<IEnumerable<IAttachmentInfo>>(SaveAllAttachmentRequest);
            SaveAttachmentRequestCommand = new RelayCommand<IAttachmentInfo>(SaveAttachmentRequest);
            // this command is the response from the control to open the attachment
            CopyAttachmentResponseCommand = new RelayCommand<ICopyAttachmentInfoResponse>(CopyAttachmentRequest);
            // These two are RoutedCommands with no handler in this class, so executing them from
            // RegisterMessages raises routed command events for the view's command bindings to
            // handle.
            SaveAllAttachmentResponseCommand = new RoutedCommand();
            SaveAttachmentResponseCommand = new RoutedCommand();
            SaveAdvancedPackageRequestCommand = new RelayCommand<IEnumerable<IAttachmentInfo>>(SaveAdvancedPackageRequest);

            // This runs before RegisterMessages, and while nothing has subscribed yet its
            // PropertyChanged reaches no listener.
            PathToPackage = context.Model.PackagePath;
            RegisterMessages();
        }

        /// <summary>
        /// Each handler only forwards the message payload to its response command, and the
        /// null-conditional calls make a handler do nothing while its command property is null.
        /// </summary>
        private void RegisterMessages()
        {
            _messenger.Register<SaveAllAttachmentResponseMessage>(this, message =>
            {
                SaveAllAttachmentResponseCommand?.Execute(message.AttachmentInfoList);
            });

            _messenger.Register<SaveAttachmentResponseMessage>(this, message =>
            {
                SaveAttachmentResponseCommand?.Execute(message.AttachmentInfoResponse);
            });

            _messenger.Register<SaveAdvancedPackageResponseMessage>(this, message =>
            {
                // The constructor never assigns SaveAdvancedPackageResponseCommand, so this
                // handler does nothing until some other code sets that property.
                SaveAdvancedPackageResponseCommand?.Execute(message.AttachmentInfoResponses);
            });
        }

        private void SaveAdvancedPackageRequest(IEnumerable<IAttachmentInfo> fileList)
        {
            _messenger.Send(new SaveAdvancedPackageRequestMessage(fileList));
        }

        private void CopyAttachmentRequest(ICopyAttachmentInfoResponse openAttachmentInfo)
        {
            _messenger.Send(new OpenAttachmentResponseMessage(openAttachmentInfo));
        }

        /// <summary>
        /// This requires PackageResult and its DecryptedPackage to be set. For a reply-all to a
        /// package sent to a and b by s, To is [a, b, s] and Cc holds the package's Cc addresses. A
        /// plain reply sends to [s] with Cc null. A null sender adds a null entry to the address
        /// list.
        /// </summary>
        public void Reply(bool replyAll)
        {
            // The wait cursor is shown only when a main window exists, and it is restored to the
            // arrow once CreateMessage returns.
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Cursor = Cursors.Wait;
            }
            var currentPackage = PackageResult.DecryptedPackage;
            var addressList = new List<string>();
            addressList.AddRange(currentPackage.ToRecipients.Select((x) => x.Address));
            addressList.Add(currentPackage.Sender?.Address);

            // For secure-access packages without the advanced structure, the HTML body is not
            // copied into the reply. A localized notice wrapped in a body element goes in its
            // place, and the plain Body is still passed.
            if (PackageResult.OpenPackageResult.OpenPackageContext.SecureAccess && !PackageResult.OpenPackageResult.OpenPackageContext.IsAdvancedStructure)
            {
                string message = "<body>" + FileReaderCache.ObrabexFileReader["MessageBodyRemovedForSecurityReasons"] + "</body>";
                _outlookMailProvider.CreateMessage(replyAll ? addressList.ToArray() : new[] { currentPackage.Sender?.Address }, replyAll ? currentPackage.CcRecipients?.Select((x) => x.Address).ToArray() : null,
                                                   currentPackage.Subject, message, currentPackage.Body, true);
            }
            else
            {
                _outlookMailProvider.CreateMessage(replyAll ? addressList.ToArray() : new[] { currentPackage.Sender?.Address }, replyAll ? currentPackage.CcRecipients?.Select((x) => x.Address).ToArray() : null,
                                                   currentPackage.Subject, currentPackage.HtmlBody, currentPackage.Body, true);
            }
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Cursor = Cursors.Arrow;
            }
        }

        private void SaveAttachmentRequest(IAttachmentInfo attachmentInfo)
        {
            _messenger.Send(new SaveAttachmentRequestMessage(attachmentInfo));
        }

        private void SaveAllAttachmentRequest(IEnumerable<IAttachmentInfo> attachmentInfos)
        {
            _messenger.Send(new SaveAllAttachmentRequestMessage(attachmentInfos));
        }

        /// <summary>
        /// The decrypted message is sent only for a non-null value, and it goes out before
        /// PropertyChanged. Setting null still raises PropertyChanged.
        /// </summary>
        public PackageResult PackageResult
        {
            get { return _packageResult; }
            set
            {
                _packageResult = value;
                if (_packageResult != null)
                {
                    _messenger.Send(new PackageDecryptedMessage(_packageResult));
                }
                OnPropertyChanged();
            }
        }

        public string MediaLabel { get { return _mediaLabel; } set { _mediaLabel = value; OnPropertyChanged(); } }

        public Visibility ReplyVisibility { get { return _replyVisibility; } set { _replyVisibility = value; OnPropertyChanged(); } }

        public Visibility ReplyAllVisibility { get { return _replyAllVisibility; } set { _replyAllVisibility = value; OnPropertyChanged(); } }

        public Visibility RetryVisibility { get { return _retryVisibility; } set { _retryVisibility = value; OnPropertyChanged(); } }

        public Visibility PropertiesVisibility { get { return _propertiesVisibility; } set { _propertiesVisibility = value; OnPropertyChanged(); } }

        public ClassificationPolicy ClassificationPolicy { get { return _classificationPolicy; } set { _classificationPolicy = value; OnPropertyChanged(); } }

        #region Methods

        /// <summary>
        /// The properties request is sent only when the delegate returns a message with both a
        /// MediaId and a ClassificationPolicy. Otherwise the command does nothing.
        /// </summary>
        private void ShowPropertiesWindow()
        {
            var properties = RequestPropertiesMessage();
            if (properties?.MediaId != null && properties.ClassificationPolicy != null)
            {
                _messenger.Send(properties);
            }
        }
        #endregion Methods

        #region Properties

        public string PathToPackage
        {
            get { return _pathToPackage; }
            set
            {
                _pathToPackage = value;
                OnPropertyChanged();
            }
        }

        #endregion Properties

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so each setter reports itself
        /// without a string literal.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion INotifyPropertyChanged Members
    }
}
