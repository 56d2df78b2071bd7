/*
 * Holds the state for a folder-style view of an opened package: a directory tree, the files of the
 * chosen directory, and details for the current selection. ViewmodelSetup fills the header fields
 * and builds the tree from the container root. The view then sets SelectedDirectoryItem, which
 * rebuilds FilesItems, and SelectedFileItems; both recompute SelectedFileDetails through one
 * shared FileDetailsFactory. The constructor sets up delegates that let outside code read the
 * current selection and push export progress into ExportProgress.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Obrabex.ControlLibraries.PreviewPane.Events;
using Obrabex.ControlLibraries.PreviewPane.Extensions;
using Obrabex.ControlLibraries.PreviewPane.Factories;
using Obrabex.ControlLibraries.PreviewPane.Models;
using Obrabex.ControlLibraries.PreviewPane.Utilities;
using Obrabex.Libraries.Packages.Models;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.Mail;
using Action = System.Action;
using Application = System.Windows.Application;
using ResourceDictionary = System.Windows.ResourceDictionary;

namespace Obrabex.ControlLibraries.PreviewPane.ViewModels
{
    internal sealed class SdxFolderViewViewModel : SdxBaseViewModel
    {
        private IEnumerable<TreeViewItemModel> _items;
        private TreeViewItemModel _selectedDirectoryNode = null;
        private string _author;

        private IEnumerable<FileNodeWithIcon> _fileItems;

        private ISaveAdvancedPackageProgress _exportProgress;

        private bool _isExportProgressVisible;
        private FileDetails _selectedFileDetails;
        /// <summary>
        /// Built once in the constructor with the folder icon and reused for both file and
        /// directory details.
        /// </summary>
        private readonly FileDetailsFactory _fileDetailsFactory;
        public System.Windows.Input.ICommand OpenAttachmentCommand { get; set; }
        public Func<IEnumerable<IFileNode>> SelectedAdvancedPackageFileNodes { get; }
        public Func<TreeViewItemModel> SelectedAdvancedPackageDirectoryNode { get; }
        public Action<ISaveAdvancedPackageProgress> SaveAdvancedPackageProgress { get; set; }

        public SdxFolderViewViewModel()
        {
            // Returns an empty sequence when no files are selected, so callers never receive null.
            SelectedAdvancedPackageFileNodes = () => SelectedFileItems ?? Enumerable.Empty<IFileNode>();
            SelectedAdvancedPackageDirectoryNode = () => SelectedDirectoryItem;
            // Assigns through the ExportProgress setter, so the binding is notified of each new
            // progress object.
            SaveAdvancedPackageProgress = progress => ExportProgress = progress;
            _fileDetailsFactory = new FileDetailsFactory(GetFolderIcon().ToBitmapSource());
        }
        /// <summary>
        /// Returns null without any resource lookup when the "pack" URI scheme is not registered in
        /// the process. Otherwise it loads the resource dictionary and returns its
        /// "folderDrawingImage" entry, or null if that entry is missing or not a DrawingImage.
        /// </summary>
        private System.Windows.Media.DrawingImage GetFolderIcon()
        {
            if (!System.UriParser.IsKnownScheme("pack"))
                return null;
            var resource = new ResourceDictionary() { Source = new Uri("pack://application:,,,/Obrabex.ControlLibraries.PreviewPane;component/Resources/FolderViewIcon.xaml", UriKind.RelativeOrAbsolute) };
            return resource["folderDrawingImage"] as System.Windows.Media.DrawingImage;
        }
        /// <summary>
        /// Copies the header fields from the decrypted package, then builds the tree from the
        /// container root. FileCount and FileSize both walk EntriesRecursive filtered to IFileNode,
        /// so directories are not counted. FileSize is the sum of uncompressed lengths, so files of
        /// 100 and 250 bytes give 350. Only Author and Items raise change notification here.
        /// </summary>
        public void ViewmodelSetup(PackageResult result)
        {
            PackageLabel = result.DecryptedPackage.MediaLabel;
            Author = result.DecryptedPackage.Sender.DisplayName;
            Subject = result.DecryptedPackage.Subject;
            FileCount = result.OpenPackageResult.OpenPackageContext.Container.Root.EntriesRecursive.OfType<IFileNode>().Count();
            To = result.DecryptedPackage.ToRecipients;
            Sent = result.DecryptedPackage.CreatedTime;
            Items = TreeViewModelBuilder.Create(result.OpenPackageResult.OpenPackageContext.Container.Root).Build();
            FileSize = result.OpenPackageResult.OpenPackageContext.Container.Root.EntriesRecursive.OfType<IFileNode>().Sum(e => e.LengthUncompressed);
        }

        public bool IsExportProgressVisible
        {
            get => _isExportProgressVisible;
            set
            {
                _isExportProgressVisible = value;
                OnPropertyChanged("IsExportProgressVisible");
            }
        }
        public ISaveAdvancedPackageProgress ExportProgress
        {
            get => _exportProgress;
            set
            {
                _exportProgress = value;
                OnPropertyChanged("ExportProgress");
            }
        }
        public IEnumerable<TreeViewItemModel> Items
        {
            get => _items;
            set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }
        public IEnumerable<FileNodeWithIcon> FilesItems
        {
            get => _fileItems;
            set
            {
                _fileItems = value;
                OnPropertyChanged("FilesItems");
            }
        }

        private IEnumerable<IFileNode> _selectedFileNodes;
        public IEnumerable<IFileNode> SelectedFileItems
        {
            get => _selectedFileNodes;
            set
            {
                _selectedFileNodes = value;

                // value must not be null, because Select is called on it directly. Each node is
                // wrapped with its type description and a large icon before the factory builds the
                // details.
                SelectedFileDetails = _fileDetailsFactory.CreateFileDetails(value.Select(x => new FileNodeWithIcon() { FileNode = x, TypeDescription = x.Name.GetFileType(), Icon = x.Name.GetFileIcon(IconHelper.IconSize.Large).ToBitmap().ToBitmapSource() }));

                OnPropertyChanged("SelectedFileItems");
            }
        }
        public FileDetails SelectedFileDetails
        {
            get => _selectedFileDetails;
            set
            {
                _selectedFileDetails = value;
                OnPropertyChanged("SelectedFileDetails");
            }
        }

        public TreeViewItemModel SelectedDirectoryItem
        {
            get => _selectedDirectoryNode;
            // When a new node is stored, the file list is rebuilt from its Attachments. A null
            // node yields an empty list. The Select is deferred, so type descriptions and icons
            // are produced again each time the sequence is enumerated.
            set
            {
                // They are different nodes
                if (!ReferenceEquals(_selectedDirectoryNode, value))
                {
                    // Only a different object instance counts as a new selection; setting the same
                    // node again takes the else branch.
                    _selectedDirectoryNode = value;

                    // Update the FileItems
                    FilesItems = _selectedDirectoryNode?.Attachments.Select(attachment => new FileNodeWithIcon() { FileNode = attachment, TypeDescription = attachment.Name.GetFileType(), Icon = attachment.Name.GetFileIcon(IconHelper.IconSize.Large).ToBitmap().ToBitmapSource() }) ?? Enumerable.Empty<FileNodeWithIcon>();
                }
                else
                {
                    SelectedFileItems = Enumerable.Empty<IFileNode>();
                }

                // In both branches the details end up describing the directory node, so they
                // override anything set through SelectedFileItems just above.
                SelectedFileDetails = _fileDetailsFactory.CreateFileDetails(value);

                OnPropertyChanged("SelectedDirectoryItem");
            }
        }

        /// <summary>
        /// Sent through FileSize, apart from Author, are plain auto-properties that raise no change
        /// notification.
        /// </summary>
        public DateTime Sent { get; set; }
        public MimeAddress[] To { get; set; }
        public IEnumerable<DecryptedAttachment> Attachments { get; set; }
        public string PackageLabel { get; set; }
        public string Author
        {
            get => _author;
            set
            {
                _author = value;
                OnPropertyChanged("Author");
            }
        }
        public string Subject { get; set; }
        public int FileCount { get; set; }
        public long? FileSize { get; set; }


    }
}
