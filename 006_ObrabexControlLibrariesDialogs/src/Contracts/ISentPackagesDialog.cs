/*
 * The window contract DialogLauncher drives: the dialog's services are configured once, it is
 * shown or raised, and its reference is dropped when DialogClosing fires.
 */
using System;
using Obrabex.ControlLibraries.PackageList.Services;
using Obrabex.ControlLibraries.PackageProperties.Services;

namespace Obrabex.ControlLibraries.Dialogs.Contracts
{
    public interface ISentPackagesDialog
    {
        bool Topmost { get; set; }

        bool IsLoaded { get; }

        void Show();

        void BringIntoView();

        void CloseDialog();

        void ConfigureDependancies(IPackagePropertiesService packagePropertiesService, IPackageService packageService);

        event Func<object, object, ISentPackagesDialog> DialogClosing;
    }
}
