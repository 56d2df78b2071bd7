/*
 * A WPF user control that previews a package file and lets its host open, save and copy the
 * attachments inside it. ConfigureEngine connects the control to a configurator. The configurator
 * pushes each new view model into ControlHost's DataContext and calls back when decryption
 * finishes and when the user asks to open, save or copy. Save requests go out through request
 * commands supplied by the host, and come back through response commands the control creates.
 * Those commands extract attachments through the OpenPackageContext held in PackageResult, and any
 * result other than Success is raised as a direct routed event carrying that result. A 30 ms
 * DispatcherTimer sets a view-model flag while the mouse is over the control.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Obrabex.ControlLibraries.PreviewPane.Events;
using Obrabex.ControlLibraries.PreviewPane.Models;
using Obrabex.ControlLibraries.PreviewPane.Utilities;
using Obrabex.ControlLibraries.PreviewPane.ViewModels;
using Obrabex.Libraries.Packages.Attachments;
using Obrabex.Libraries.Packages.Interfaces;
using Obrabex.Libraries.Packages.Models;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using GalaSoft.MvvmLight.CommandWpf;
using UserControl = System.Windows.Controls.UserControl;

namespace Obrabex.ControlLibraries.PreviewPane.Controls
{
    /// <summary>
    /// Interaction logic for PreviewPane.xaml
    /// </summary>
    public partial class PreviewPane : UserControl
    {
        /// <summary>
        /// Handler shapes for the failure events; their event args carry the IResultType returned
        /// by the package context, so a handler can tell why the operation failed.
        /// </summary>
        public delegate void SaveAttachmentResultHandle(object sender, SaveAttachmentResultEventArgs args);
        public delegate void OpenAttachmentResultHandle(object sender, AttachmentResultEventArgs args);
        public delegate void CopyAttachmentResultHandle(object sender, AttachmentResultEventArgs args);

        /// <summary>
        /// The advanced-package commands bind two-way by default, so when ConfigureEngine assigns
        /// the commands the control creates, a host binding receives them back in its source.
        /// </summary>
        public static readonly DependencyProperty OpenAdvancedPackageCommandProperty = DependencyProperty.Register("OpenAdvancedPackageCommand", typeof(ICommand), typeof(PreviewPane), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty SaveAdvancedPackageCommandProperty = DependencyProperty.Register("SaveAdvancedPackageCommand", typeof(ICommand), typeof(PreviewPane), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty SaveAdvancedPackageRequestCommandProperty = DependencyProperty.Register("SaveAdvancedPackageRequestCommand", typeof(ICommand), typeof(PreviewPane), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty SaveAdvancedPackageResponseCommandProperty = DependencyProperty.Register("SaveAdvancedPackageResponseCommand", typeof(ICommand), typeof(PreviewPane), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        /// <summary>
        /// ConfigureEngine fills both save response properties with commands the control creates;
        /// the copy response command is left for the host to supply.
        /// </summary>
        public static readonly DependencyProperty SaveAttachmentResponseCommandProperty = DependencyProperty.Register("SaveAttachmentResponseCommand", typeof(ICommand), typeof(PreviewPane), new PropertyMetadata(null));
        public static readonly DependencyProperty SaveAllAttachmentResponseCommandProperty = DependencyProperty.Register("SaveAllAttachmentResponseCommand", typeof(ICommand), typeof(PreviewPane), new PropertyMetadata(null));
        /// <summary>
        /// The host supplies the request commands. They are executed through ?., so if a request
        /// command is left unset, the request is dropped without any error or event.
        /// </summary>
        public static readonly DependencyProperty SaveAttachmentRequestCommandProperty = DependencyProperty.Register("SaveAttachmentRequestCommand", typeof(ICommand), typeof(PreviewPane), new PropertyMetadata(null));
        public static readonly DependencyProperty SaveAllAttachmentRequestCommandProperty = DependencyProperty.Register("SaveAllAttachmentRequestCommand", typeof(ICommand), typeof(PreviewPane), new PropertyMetadata(null));
        public static readonly DependencyProperty CopyAttachmentResponseCommandProperty = DependencyProperty.Register("CopyAttachmentResponseCommand", typeof(ICommand), typeof(PreviewPane), new PropertyMetadata(null));

        /// <summary>
        /// Direct routing raises these events only on this control and does not bubble them, so
        /// handlers must be attached to the PreviewPane itself.
        /// </summary>
        public static readonly RoutedEvent PackageDecryptionFailedEvent = EventManager.RegisterRoutedEvent("PackageDecryptionFailed", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PreviewPane));
        public static readonly RoutedEvent PackageDecryptionSuccessEvent = EventManager.RegisterRoutedEvent("PackageDecryptionSuccessEvent", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(PreviewPane));
        public static readonly RoutedEvent CopyAttachmentFailedEvent = EventManager.RegisterRoutedEvent("CopyAttachmentFailed", RoutingStrategy.Direct, typeof(CopyAttachmentResultHandle), typeof(PreviewPane));
        public static readonly RoutedEvent SaveAttachmentFailedEvent = EventManager.RegisterRoutedEvent("SaveAttachmentFailed", RoutingStrategy.Direct, typeof(SaveAttachmentResultHandle), typeof(PreviewPane));
        public static readonly RoutedEvent OpenAttachmentFailedEvent = EventManager.RegisterRoutedEvent("OpenAttachmentFailed", RoutingStrategy.Direct, typeof(OpenAttachmentResultHandle), typeof(PreviewPane));

        public static readonly DependencyProperty PathToPackageProperty = DependencyProperty.Register("PathToPackage", typeof(string), typeof(PreviewPane), new PropertyMetadata(null));
        public static readonly DependencyProperty AttachmentPathProperty = DependencyProperty.Register("AttachmentPath", typeof(string), typeof(PreviewPane), new PropertyMetadata(null));
        public static readonly DependencyProperty ClassificationPolicyProperty = DependencyProperty.Register("ClassificationPolicy", typeof(ClassificationPolicy), typeof(PreviewPane), new PropertyMetadata(null));
        /// <summary>
        /// Stays false until ProcessResults handles a successful decryption.
        /// </summary>
        public static readonly DependencyProperty IsOwnerProperty = DependencyProperty.Register("IsOwner", typeof(bool), typeof(PreviewPane), new PropertyMetadata(false));
        public static readonly DependencyProperty PackageResultProperty = DependencyProperty.Register("PackageResult", typeof(PackageResult), typeof(PreviewPane), new PropertyMetadata(null));

        /// <summary>
        /// The CLR event wrappers forward to AddHandler and RemoveHandler, so handlers can be
        /// attached either in XAML or in code.
        /// </summary>
        public event RoutedEventHandler PackageDecryptionSuccess
        {
            add => AddHandler(PackageDecryptionSuccessEvent, value);
            remove => RemoveHandler(PackageDecryptionSuccessEvent, value);
        }

        public event RoutedEventHandler PackageDecryptionFailed
        {
            add => AddHandler(PackageDecryptionFailedEvent, value);
            remove => RemoveHandler(PackageDecryptionFailedEvent, value);
        }

        public event OpenAttachmentResultHandle OpenAttachmentFailed
        {
            add => AddHandler(OpenAttachmentFailedEvent, value);
            remove => RemoveHandler(OpenAttachmentFailedEvent, value);
        }

        public event CopyAttachmentResultHandle CopyAttachmentFailed
        {
            add => AddHandler(CopyAttachmentFailedEvent, value);
            remove => RemoveHandler(CopyAttachmentFailedEvent, value);
        }

        public event SaveAttachmentResultHandle SaveAttachmentFailed
        {
            add => AddHandler(SaveAttachmentFailedEvent, value);
            remove => RemoveHandler(SaveAttachmentFailedEvent, value);
        }

        private void RaisePackageDecryptionSuccess()
        {
            var newEventArgs = new RoutedEventArgs(PackageDecryptionSuccessEvent);
            RaiseEvent(newEventArgs);
        }
        private void RaisePackageDecryptionFailed()
        {
            var newEventArgs = new RoutedEventArgs(PackageDecryptionFailedEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Each failure raiser wraps the IResultType in its event args and raises it synchronously
        /// on the calling thread. Background callers therefore marshal to the Dispatcher first, as
        /// SaveAdvancedPackageAsync does.
        /// </summary>
        private void RaiseSaveAttachmentFailedEvent(IResultType result)
        {
            SaveAttachmentResultEventArgs eventArgs = new SaveAttachmentResultEventArgs(SaveAttachmentFailedEvent, result);
            RaiseEvent(eventArgs);
        }

        private void RaiseCopyAttachmentFailedEvent(IResultType result)
        {
            AttachmentResultEventArgs eventArgs = new AttachmentResultEventArgs(CopyAttachmentFailedEvent, result);
            RaiseEvent(eventArgs);
        }

        private void RaiseOpenAttachmentFailedEvent(IResultType result)
        {
            AttachmentResultEventArgs eventArgs = new AttachmentResultEventArgs(OpenAttachmentFailedEvent, result);
            RaiseEvent(eventArgs);
        }

        public PackageResult PackageResult
        {
            get => (PackageResult)GetValue(PackageResultProperty);
            set => SetValue(PackageResultProperty, value);
        }

        public bool IsOwner
        {
            get => (bool)GetValue(IsOwnerProperty);
            set => SetValue(IsOwnerProperty, value);
        }

        public ClassificationPolicy ClassificationPolicy
        {
            get => (ClassificationPolicy)GetValue(ClassificationPolicyProperty);
            set => SetValue(ClassificationPolicyProperty, value);
        }

        public string AttachmentPath
        {
            get => (string)GetValue(AttachmentPathProperty);
            set => SetValue(AttachmentPathProperty, value);
        }

        public string PathToPackage
        {
            get => (string)GetValue(PathToPackageProperty);
            set
            {
                // Bindings and styles write the dependency property directly and skip this setter,
                // so the reload below runs only when the property is assigned in code. That path
                // needs ConfigureEngine to have run already, or the configurator is null.
                SetValue(PathToPackageProperty, value);
                _previewViewModelConfigurator.ConfigureControl(PathToPackage);
            }
        }

        public ICommand OpenAdvancedPackageCommand
        {
            get => (ICommand)GetValue(OpenAdvancedPackageCommandProperty);
            set => SetValue(OpenAdvancedPackageCommandProperty, value);
        }

        public ICommand SaveAdvancedPackageCommand
        {
            get => (ICommand)GetValue(SaveAdvancedPackageCommandProperty);
            set => SetValue(SaveAdvancedPackageCommandProperty, value);
        }

        public ICommand SaveAdvancedPackageRequestCommand
        {
            get => (ICommand)GetValue(SaveAdvancedPackageRequestCommandProperty);
            set => SetValue(SaveAdvancedPackageRequestCommandProperty, value);
        }

        public ICommand SaveAdvancedPackageResponseCommand
        {
            get => (ICommand)GetValue(SaveAdvancedPackageResponseCommandProperty);
            set => SetValue(SaveAdvancedPackageResponseCommandProperty, value);
        }

        public ICommand SaveAttachmentResponseCommand
        {
            get => (ICommand)GetValue(SaveAttachmentResponseCommandProperty);
            set => SetValue(SaveAttachmentResponseCommandProperty, value);
        }

        public ICommand SaveAllAttachmentResponseCommand
        {
            get => (ICommand)GetValue(SaveAllAttachmentResponseCommandProperty);
            set => SetValue(SaveAllAttachmentResponseCommandProperty, value);
        }

        public ICommand SaveAttachmentRequestCommand
        {
            get => (ICommand)GetValue(SaveAttachmentRequestCommandProperty);
            set => SetValue(SaveAttachmentRequestCommandProperty, value);
        }

        public ICommand SaveAllAttachmentRequestCommand
        {
            get => (ICommand)GetValue(SaveAllAttachmentRequestCommandProperty);
            set => SetValue(SaveAllAttachmentRequestCommandProperty, value);
        }

        public ICommand CopyAttachmentResponseCommand
        {
            get => (ICommand)GetValue(CopyAttachmentResponseCommandProperty);
            set => SetValue(CopyAttachmentResponseCommandProperty, value);
        }

        /// <summary>
        /// The three dependency fields are set only in ConfigureEngine. Only
        /// SaveAdvancedPackageAsync uses ?. on the configurator; the other uses have no null check.
        /// </summary>
        private DispatcherTimer _timer;
        private IPreviewViewModelConfigurator _previewViewModelConfigurator;
        private IRequireClassificationPolicy _requireClassificationPolicy;
        private IRequireTokenInformation _requireTokenInformation;

        /// <summary>
        /// The timer starts here, before ConfigureEngine runs. That is harmless because
        /// CheckCursorPosition returns early until ControlHost holds a PreviewPaneViewModel.
        /// </summary>
        public PreviewPane()
        {
            InitializeComponent();
            InitializeTimer();
        }

        /// <summary>
        /// Every callback is attached before ConfigureControl is called, so anything the
        /// configurator reports while loading already reaches this control. The final block covers
        /// a PathToPackage value that was set before the engine existed, for example by a binding.
        /// </summary>
        public void ConfigureEngine(IPreviewViewModelConfigurator previewViewModelConfigurator, IRequireClassificationPolicy requireClassificationPolicy, IRequireTokenInformation requireTokenInformation)
        {
            _requireClassificationPolicy = requireClassificationPolicy;
            _requireTokenInformation = requireTokenInformation;
            _previewViewModelConfigurator = previewViewModelConfigurator;

            // The configurator replaces the whole view model as the state changes.
            // CheckCursorPosition reads the same DataContext to decide whether the mouse flag
            // applies.
            _previewViewModelConfigurator.ControlViewStateChanged = dc =>
            {
                ControlHost.DataContext = dc;
            };

            _previewViewModelConfigurator.InformDecryptionComplete = (dc) => ProcessResults(dc);
            _previewViewModelConfigurator.OpenAttachmentRequest = (context, args) => OpenAttachment(context, args);
            _previewViewModelConfigurator.SaveAttachmentRequest = (context, args) => SaveAttachmentRequestRaiseEvent(context, args);
            _previewViewModelConfigurator.CopyAttachmentRequest = (openPackageContext, args) => CopyAttachmentRequestRaiseEvent(openPackageContext, args);

            SaveAttachmentResponseCommand = new RelayCommand<IAttachmentInfoResponse>(SaveAttachmentResponse);
            SaveAllAttachmentResponseCommand = new RelayCommand<IEnumerable<IAttachmentInfoResponse>>(SaveAllAttachmentResponse);
            SaveAdvancedPackageCommand = new RelayCommand(SaveAdvancedPackage);
            OpenAdvancedPackageCommand = new RelayCommand(OpenAdvancedPackage);
            // The async lambda makes Execute return at the first await, while the files keep
            // saving in the background one after another.
            SaveAdvancedPackageResponseCommand = new RelayCommand<IEnumerable<IAttachmentInfoResponse>>(async (responseFileList) => await SaveAdvancedPackageResponse(responseFileList));
            
            if (!String.IsNullOrEmpty(PathToPackage))
            {
                _previewViewModelConfigurator.ConfigureControl(PathToPackage);
            }
        }

        /// <summary>
        /// A null list is ignored. ToList enumerates the responses once and fixes the count, so a
        /// list of three files gives a report with TotalFiles 3. One report object is shared by
        /// every file, so progress advances across the whole batch. This method reads
        /// PackageResult's context directly, so it needs a completed successful decryption.
        /// </summary>
        private async Task SaveAdvancedPackageResponse(IEnumerable<IAttachmentInfoResponse> responseFileList)
        {
            if (responseFileList != null)
            {
                var fileList = responseFileList.ToList();

                _previewViewModelConfigurator.ShowExportProgress.Invoke(true);

                SaveAdvancedPackageProgressInfo report = new SaveAdvancedPackageProgressInfo(fileList.Count(), PackageResult.OpenPackageResult.OpenPackageContext, PathToPackage);

                // Each file is awaited before the next one starts, so extractions never overlap
                // and the shared counter is touched by only one file at a time.
                foreach (var item in fileList)
                {
                    await SaveAdvancedPackageAsync(item, report);
                }

                // The progress display is hidden only after the last file has finished.
                _previewViewModelConfigurator.ShowExportProgress.Invoke(false);
            }
        }

        /// <summary>
        /// Selected file nodes take priority over the selected directory. Each selected file
        /// becomes an AttachmentInfo carrying only its bare node name. Without any selected file,
        /// the selected directory is flattened into relative paths instead. Either list goes out
        /// through the host's request command.
        /// </summary>
        private void SaveAdvancedPackage()
        {
            var nodeList = _previewViewModelConfigurator.SelectedAdvancedPackageFileNodes.Invoke();

            if (nodeList.Any())
            {
                var listAttachmentsInfo = nodeList.Select(item => new AttachmentInfo(item.Name, item.NodeId)).Cast<IAttachmentInfo>().ToList();

                SaveAdvancedPackageRequestCommand?.Execute(listAttachmentsInfo);

                // The early return keeps the directory branch from sending a second request for
                // the same action.
                return;

            }

            // The directory node is passed on without a null check, and BuildFileList reads its
            // Name straight away.
            var directoryNode = _previewViewModelConfigurator.SelectedAdvancedPackageDirectoryNode.Invoke();

            var fileListInfo = DirectoryNodeFileList(directoryNode);

            SaveAdvancedPackageRequestCommand?.Execute(fileListInfo);
        }

        private IEnumerable<IAttachmentInfo> DirectoryNodeFileList(TreeViewItemModel treeViewItem)
        {
            List<IAttachmentInfo> fileListInfo = new List<IAttachmentInfo>();

            BuildFileList(treeViewItem, string.Empty, ref fileListInfo);

            return fileListInfo;
        }

        /// <summary>
        /// Walks the tree depth first, adding each node's attachments before descending into its
        /// children. Paths build up from the empty start. For example, a directory Docs holding
        /// a.txt and a child Sub with b.txt gives Docs\a.txt and then Docs\Sub\b.txt. Each entry
        /// keeps its attachment's NodeId for extraction.
        /// </summary>
        private void BuildFileList(TreeViewItemModel treeViewItem, string outputDirectory, ref List<IAttachmentInfo> fileListInfo)
        {
            var path = Path.Combine(outputDirectory, treeViewItem.Name);

            foreach (var item in treeViewItem.Attachments)
            {
                var fileName = Path.Combine(path, item.Name);

                fileListInfo.Add(new AttachmentInfo(fileName, item.NodeId));
            }

            foreach (var subItem in treeViewItem.Children)
            {
                BuildFileList(subItem, path, ref fileListInfo);
            }
        }

        /// <summary>
        /// Task.Run moves the extraction off the UI thread. When the report has no context, the
        /// file is skipped with no progress update and no event, and the counter does not advance.
        /// </summary>
        private async Task SaveAdvancedPackageAsync(IAttachmentInfoResponse fileItem, ISaveAdvancedPackageProgressInfo progressInfo)
        {
            await Task.Run(() =>
            {
                if (progressInfo.Context != null)
                {
                    // CurrentFile++ hands the counter's value before the increment to the progress
                    // callback, then advances it for the next file. Whatever value the report
                    // starts with is what the first file shows. The callback and the failure event
                    // touch the UI, so they run on the control's Dispatcher; only the extraction
                    // stays on the worker.
                    Dispatcher.Invoke(() => _previewViewModelConfigurator?.SaveAdvancedPackageProgress.Invoke(new SaveAdvancedPackageProgress(Path.GetFileName(fileItem.FullName), progressInfo.TotalFiles, progressInfo.CurrentFile++)));

                    // Writes the attachment to the FullName chosen in the host's response, using
                    // the package path captured when the report was built rather than the current
                    // PathToPackage.
                    var result = progressInfo.Context.ExtractAttachment(progressInfo.PathToPackage, fileItem.Id, fileItem.FullName);

                    if (result != AttachmentOpenResultTypes.Success)
                    {
                        Dispatcher.Invoke(() => RaiseSaveAttachmentFailedEvent(result));
                    }
                }
            });
        }

        /// <summary>
        /// Opens each selected file node in turn on the UI thread, and each failure raises its own
        /// event. With no file selected, nothing happens; a selected directory is not opened.
        /// </summary>
        private void OpenAdvancedPackage()
        {
            var nodeList = _previewViewModelConfigurator.SelectedAdvancedPackageFileNodes.Invoke();

            if (nodeList.Any())
            {
                foreach (var item in nodeList)
                {
                    OpenAttachment(PackageResult.OpenPackageResult.OpenPackageContext, item.NodeId);
                }
            }
        }

        /// <summary>
        /// On success, the properties are updated before the success event is raised, so handlers
        /// already see the new PackageResult, IsOwner and ClassificationPolicy.
        /// </summary>
        private void ProcessResults(InformDecryptionCompleteModel dc)
        {
            if (dc.Success)
            {
                // string.Equals here is ordinal and case-sensitive, so a UPN that differs only in
                // letter case counts as a different user.
                IsOwner = _requireTokenInformation.Upn.Equals(dc.UserPrincipalName);
                PackageResult = dc.PackageResult;
                ClassificationPolicy = _requireClassificationPolicy.ProvideClassificationPolicy();
                RaisePackageDecryptionSuccess();
            }
            else
            {
                // A failure leaves the PackageResult, IsOwner and policy from any earlier success
                // in place.
                RaisePackageDecryptionFailed();
            }
        }

        /// <summary>
        /// Opens the attachment with the context the caller passes in and targets AttachmentPath. A
        /// failing result is reported only through the event.
        /// </summary>
        private void OpenAttachment(OpenPackageContext openPackageContext, uint attachmentId)
        {
            var result = openPackageContext.OpenAttachment(PathToPackage, attachmentId, AttachmentPath);

            if (result != AttachmentOpenResultTypes.Success)
            {
                RaiseOpenAttachmentFailedEvent(result);
            }
        }

        /// <summary>
        /// The host calls this with the path it chose for the single request that
        /// SaveAttachmentRequestRaiseEvent sent out.
        /// </summary>
        private void SaveAttachmentResponse(IAttachmentInfoResponse attachmentInfoResponse)
        {
            SaveAttachment(attachmentInfoResponse.Id, attachmentInfoResponse.FullName);
        }

        /// <summary>
        /// Each item is saved on its own, so one failed extraction raises its event and the loop
        /// continues with the next item.
        /// </summary>
        private void SaveAllAttachmentResponse(IEnumerable<IAttachmentInfoResponse> attachmentInfoResponseList)
        {
            foreach (var item in attachmentInfoResponseList)
            {
                SaveAttachment(item.Id, item.FullName);
            }
        }

        /// <summary>
        /// The attachment is extracted into the AttachmentPath directory using PackageResult's
        /// context. Without a loaded package nothing happens and no event is raised. After a
        /// failure, the early return stops the host from being told about a copy that does not
        /// exist.
        /// </summary>
        private void CopyAttachmentRequestRaiseEvent(OpenPackageContext openPackageContext, uint attachmentId)
        {
            if (PackageResult?.OpenPackageResult?.OpenPackageContext != null)
            {
                IResultType result = PackageResult?.OpenPackageResult?.OpenPackageContext.ExtractAttachmentToDirectory(PathToPackage, attachmentId, AttachmentPath);

                if (result != AttachmentOpenResultTypes.Success)
                {
                    RaiseCopyAttachmentFailedEvent(result);
                    return;
                }

                var attachementInfo = PackageResult.OpenPackageResult?.OpenPackageContext.AttachmentName(attachmentId);

                // On success, the host receives the attachment's file name and id together with
                // the directory it was copied into.
                CopyAttachmentResponseCommand?.Execute(new CopyAttachmentInfoResponse(new AttachmentInfo(attachementInfo.Filename, attachmentId), AttachmentPath));
            }
        }

        /// <summary>
        /// All asks for the package's full attachment list, and otherwise only the entry for NodeId
        /// is looked up. The host is expected to answer through the matching response command.
        /// PackageResult is read without a null check here.
        /// </summary>
        private void SaveAttachmentRequestRaiseEvent(OpenPackageContext openPackageContext, AttachmentEventArgs attachmentArgs)
        {
            if (attachmentArgs.All)
            {
                var fileList = PackageResult.OpenPackageResult.OpenPackageContext.AttachmentInfo();

                SaveAllAttachmentRequestCommand?.Execute(fileList);
            }
            else
            {
                var attachementInfo = PackageResult.OpenPackageResult.OpenPackageContext.AttachmentName(attachmentArgs.NodeId);

                SaveAttachmentRequestCommand?.Execute(attachementInfo);
            }
        }

        /// <summary>
        /// Public, so the host can also call it directly. Without an open package context it does
        /// nothing, and a result other than Success raises SaveAttachmentFailed.
        /// </summary>
        public void SaveAttachment(uint attachmentId, string filename)
        {
            if (PackageResult?.OpenPackageResult?.OpenPackageContext != null)
            {
                IResultType result = PackageResult.OpenPackageResult?.OpenPackageContext.ExtractAttachment(PathToPackage, attachmentId, filename);

                if (result != AttachmentOpenResultTypes.Success)
                {
                    RaiseSaveAttachmentFailedEvent(result);
                }
            }
        }

        /// <summary>
        /// Reloads the package already named by PathToPackage; an empty or null path is ignored.
        /// </summary>
        public void Update()
        {
            if (!String.IsNullOrEmpty(PathToPackage))
            {
                _previewViewModelConfigurator.ConfigureControl(PathToPackage);
            }
        }

        /// <summary>
        /// The timer is started in the constructor, so polling begins as soon as the control
        /// exists. It stops while the control is unloaded and starts again when it is loaded. A
        /// DispatcherTimer ticks on the UI thread, which lets the handler touch the view model
        /// directly.
        /// </summary>
        public void InitializeTimer()
        {
            _timer = new DispatcherTimer();
            _timer.Tick += Timer_Check;
            // 30 ms gives about 33 cursor checks per second.
            _timer.Interval = TimeSpan.FromMilliseconds(30);
            _timer.Start();
            // The Tick handler is attached only once, so stopping on unload and starting on load
            // never doubles the number of checks.
            Loaded += (s, e) => _timer.Start();
            Unloaded += (s, e) => _timer.Stop();
        }

        protected void Timer_Check(object sender, EventArgs e)
        {
            CheckCursorPosition();
        }

        void CheckCursorPosition()
        {
            // Off screen (no window yet) there is no position to compare, and only a state view model has the flag.
            if (!(ControlHost.DataContext is PreviewPaneViewModel viewModel) || PresentationSource.FromVisual(this) == null)
                return;

            // The rectangle's origin comes from PointToScreen, so it is compared in screen
            // coordinates with the WinForms cursor position.
            var rect = GetAbsolutePlacement(this, true);

            // Rect.Contains includes the edges, so a cursor exactly on the border still counts as
            // over the control.
            if (rect.Contains(new System.Windows.Point(System.Windows.Forms.Control.MousePosition.X, System.Windows.Forms.Control.MousePosition.Y)))
                viewModel.ShouldShowMessage = true;
            else
                viewModel.ShouldShowMessage = false;
        }

        /// <summary>
        /// With relativeToScreen, the element's screen rectangle is returned. Otherwise the main
        /// window's screen origin is subtracted: an element at (500,300) in a main window at
        /// (100,50) gives (400,250). Without a main window, the screen position is returned
        /// unchanged. The size is always ActualWidth by ActualHeight.
        /// </summary>
        public System.Windows.Rect GetAbsolutePlacement(FrameworkElement element, bool relativeToScreen = false)
        {
            // PointToScreen throws when the element has no PresentationSource, so callers must
            // first confirm it is on screen, as CheckCursorPosition does.
            var absolutePos = element.PointToScreen(new System.Windows.Point(0, 0));

            if (relativeToScreen)
            {
                return new System.Windows.Rect(absolutePos.X, absolutePos.Y, element.ActualWidth, element.ActualHeight);
            }

            if (Application.Current.MainWindow != null)
            {
                var posMW = Application.Current.MainWindow.PointToScreen(new System.Windows.Point(0, 0));
                absolutePos = new System.Windows.Point(absolutePos.X - posMW.X, absolutePos.Y - posMW.Y);
            }

            return new System.Windows.Rect(absolutePos.X, absolutePos.Y, element.ActualWidth, element.ActualHeight);
        }
    }
}
