using System.Windows;
using System.Windows.Controls;
using Obrabex.ControlLibraries.PackageList.Services;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.ControlLibraries.PackageList
{
    /// <summary>
    /// The user's sent packages; SelectedMediaId is the id of the chosen one.
    /// </summary>
    public partial class PackageListControl : UserControl
    {
        /// <summary>
        /// The default of null means nothing is selected. Bindings write the selection back without
        /// needing Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty SelectedMediaIdProperty = DependencyProperty.Register(
            nameof(SelectedMediaId), typeof(MediaId), typeof(PackageListControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public PackageListControl()
        {
            InitializeComponent();
        }

        public MediaId SelectedMediaId
        {
            get => (MediaId)GetValue(SelectedMediaIdProperty);
            set => SetValue(SelectedMediaIdProperty, value);
        }

        public void ConfigureControl(IPackageService packageService)
        {
            // Nothing is listed until this is called, and each call replaces the items source. A
            // null service throws NullReferenceException.
            Packages.ItemsSource = packageService.ProvideSentPackages();
        }
    }
}
