/*
 * Loads a package's media info once and derives its properties tab and file list from it. Edits
 * are tracked against a baseline and sent back through the service on Save.
 */
using System.Collections.Generic;
using Obrabex.ControlLibraries.PackageProperties.Models;
using Obrabex.ControlLibraries.PackageProperties.Models.PropertiesTab;
using Obrabex.ControlLibraries.PackageProperties.Services;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;

namespace Obrabex.ControlLibraries.PackageProperties.ViewModels
{
    /// <summary>
    /// One package as the control shows it: an edited copy of its properties tab, kept beside the
    /// original to tell whether anything changed, and its file list.
    /// </summary>
    public sealed class PackagePropertiesViewModel
    {
        private readonly IPackagePropertiesService _packagePropertiesService;
        private PropertiesTabModel _original;

        public PackagePropertiesViewModel(IPackagePropertiesService packagePropertiesService, MediaId mediaId)
        {
            _packagePropertiesService = packagePropertiesService;
            MediaId = mediaId;
            var mediaInfo = packagePropertiesService.ProvideMediaInfo(mediaId);
            _original = packagePropertiesService.PopulatePropertiesTabModel(mediaInfo);
            // Properties is a separate instance built from _original, so edits made through it
            // leave the baseline to compare with; a missing tab leaves both null.
            Properties = _original == null ? null : new PropertiesTabModel(_original);
            Files = packagePropertiesService.PopulateFileModels(mediaInfo, ContainerFactory.Create());
        }

        public MediaId MediaId { get; }

        public PropertiesTabModel Properties { get; }

        public IEnumerable<FileModel> Files { get; }

        /// <summary>
        /// False while _original is null, so Save is reached from PackageProperties only when
        /// Properties exists; otherwise it rests on PropertiesTabModel.Equals.
        /// </summary>
        public bool HasChanges => _original != null && !_original.Equals(Properties);

        public void Save()
        {
            _packagePropertiesService.UpdatePackageProperties(new UpdateMediaPropertiesModel(MediaId, Properties));
            // Rebuilding the baseline from the saved values makes HasChanges measure only edits
            // made after this save.
            _original = new PropertiesTabModel(Properties);
        }
    }
}
