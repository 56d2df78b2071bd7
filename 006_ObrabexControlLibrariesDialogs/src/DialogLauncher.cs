/*
 * Holds one sent-packages dialog at a time, built by a factory and wired with the two package
 * services. The reference is forgotten when the dialog closes, so the next request builds a new
 * one.
 */
using System;
using Obrabex.ControlLibraries.Dialogs.Contracts;
using Obrabex.ControlLibraries.Dialogs.Dialog;
using Obrabex.ControlLibraries.Dialogs.ViewModels;
using Obrabex.ControlLibraries.PackageList.Services;
using Obrabex.ControlLibraries.PackageProperties.Services;

namespace Obrabex.ControlLibraries.Dialogs
{
    /// <summary>
    /// Keeps one sent-packages dialog: shows it, brings it forward while it is open, and makes a new one after it closes.
    /// </summary>
    internal sealed class DialogLauncher : IDialogLauncher
    {
        private readonly IPackagePropertiesService _packagePropertiesService;
        private readonly IPackageService _packageService;
        private readonly Func<ISentPackagesDialog> _createDialog;
        private ISentPackagesDialog _dialog;

        public DialogLauncher(IPackagePropertiesService packagePropertiesService, IPackageService packageService)
            : this(packagePropertiesService, packageService, () => new SentPackagesDialog(new SentPackagesViewModel()))
        {
        }

        /// <summary>
        /// Takes the dialog factory as a parameter; the public constructor passes one that builds a
        /// SentPackagesDialog with a new SentPackagesViewModel.
        /// </summary>
        internal DialogLauncher(IPackagePropertiesService packagePropertiesService, IPackageService packageService, Func<ISentPackagesDialog> createDialog)
        {
            _packagePropertiesService = packagePropertiesService;
            _packageService = packageService;
            _createDialog = createDialog;
        }

        public void ShowSentPackagesDialog()
        {
            if (_dialog == null)
            {
                _dialog = _createDialog();
                _dialog.ConfigureDependancies(_packagePropertiesService, _packageService);
                // Clearing the field on close makes the next call create and configure a fresh
                // dialog instead of reusing a closed window.
                _dialog.DialogClosing += (sender, args) => _dialog = null;
            }

            if (_dialog.IsLoaded)
            {
                // Setting Topmost and clearing it again lifts an already open dialog above other
                // windows without leaving it pinned on top.
                _dialog.Topmost = true;
                _dialog.BringIntoView();
                _dialog.Topmost = false;
                return;
            }

            _dialog.Show();
        }
    }
}
