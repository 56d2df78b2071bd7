/*
 * Operations the Properties UI calls. They load a package's media info with its contents, build
 * the tab model, list the files stored in the contents, and send edited properties back.
 * PackagePropertiesService implements them, and AddPackageProperties registers it.
 */
using System.Collections.Generic;
using Obrabex.ControlLibraries.PackageProperties.Models;
using Obrabex.ControlLibraries.PackageProperties.Models.PropertiesTab;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;

namespace Obrabex.ControlLibraries.PackageProperties.Services
{
    public interface IPackagePropertiesService
    {
        IEnumerable<FileModel> PopulateFileModels(MediaInfo mediaInfo, IContainer container);

        PropertiesTabModel PopulatePropertiesTabModel(MediaInfo mediaInfo);

        MediaInfo ProvideMediaInfo(MediaId packageId);

        void UpdatePackageProperties(UpdateMediaPropertiesModel updateMediaProperties);
    }
}
