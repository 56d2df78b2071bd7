using System;
using System.Collections.Generic;
using Obrabex.ControlLibraries.PreviewPane.Events;
using Obrabex.ControlLibraries.PreviewPane.Models;
using Obrabex.Libraries.Packages.Models;
using Obrabex.Sdx.Container;

namespace Obrabex.ControlLibraries.PreviewPane
{
    /// <summary>
    /// Drives the preview pane: opens a package, hands each state view model to the control and asks the
    /// control to act on attachments.
    /// </summary>
    public interface IPreviewViewModelConfigurator
    {
        Action<object> ControlViewStateChanged { get; set; }
        Action<InformDecryptionCompleteModel> InformDecryptionComplete { get; set; }
        Action<OpenPackageContext, uint> OpenAttachmentRequest { get; set; }
        Action<OpenPackageContext, uint> CopyAttachmentRequest { get; set; }
        Action<OpenPackageContext, AttachmentEventArgs> SaveAttachmentRequest { get; set; }
        Action<bool> ShowExportProgress { get; }
        Func<IEnumerable<IFileNode>> SelectedAdvancedPackageFileNodes { get; }
        Func<TreeViewItemModel> SelectedAdvancedPackageDirectoryNode { get; }
        Action<ISaveAdvancedPackageProgress> SaveAdvancedPackageProgress { get; }

        void ConfigureControl(string pathToPackage);
    }
}
