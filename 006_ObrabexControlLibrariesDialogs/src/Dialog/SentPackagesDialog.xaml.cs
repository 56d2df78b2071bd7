/*
 * Window that hosts a package list and package properties control, exposed through
 * ISentPackagesDialog. The constructor routes the properties control's save event to the view
 * model and relays window closing through DialogClosing. ConfigureDependancies hands each service
 * to its child control.
 */
using System;
using System.Windows;
using Obrabex.ControlLibraries.Dialogs.Contracts;
using Obrabex.ControlLibraries.Dialogs.ViewModels;
using Obrabex.ControlLibraries.PackageList.Services;
using Obrabex.ControlLibraries.PackageProperties.Services;

namespace Obrabex.ControlLibraries.Dialogs.Dialog
{
    public partial class SentPackagesDialog : Window, ISentPackagesDialog
    {
        internal SentPackagesDialog(SentPackagesViewModel viewmodel)
        {
            InitializeComponent();       
            // Handled at window level, so the event reaching the window goes to
            // viewmodel.ShouldSaveChanges.
            AddHandler(
                PackageProperties.PackageProperties.ShouldSaveEvent,
                new RoutedEventHandler(viewmodel.ShouldSaveChanges)
            );
            
            // Relays the window and CancelEventArgs to subscribers; the returned dialog is
            // ignored, and nothing is raised without subscribers.
            Closing += (sender, args) => DialogClosing?.Invoke(sender, args);
            DataContext = viewmodel;
        }

        public void ConfigureDependancies(IPackagePropertiesService packagePropertiesService, IPackageService packageService)
        {
            PackagePropertiesComponent.ConfigureControl(packagePropertiesService);
            PackageListComponent.ConfigureControl(packageService);
        }

        public event Func<object, object, ISentPackagesDialog> DialogClosing;

        public void CloseDialog()
        {
            Close();
        }
        void ISentPackagesDialog.Show()
        {
            Show();
        }

        bool ISentPackagesDialog.Topmost
        {
            get
            {
                return Topmost;
            }
            set
            {
                Topmost = value;
            }
        }

        void ISentPackagesDialog.BringIntoView()
        {
            this.BringIntoView();
        }

        bool ISentPackagesDialog.IsLoaded => this.IsLoaded;
    }
}
