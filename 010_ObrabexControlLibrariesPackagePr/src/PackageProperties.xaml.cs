/*
 * Binds a view model for the package named by MediaId, but only once ConfigureControl has supplied
 * the service; until both exist nothing binds. On a new MediaId, on reconfiguration and on
 * Unloaded, edits to the current model go through OfferSave, which saves them only if a handler
 * accepted.
 */
using System.Windows;
using System.Windows.Controls;
using Obrabex.ControlLibraries.PackageProperties.Contracts;
using Obrabex.ControlLibraries.PackageProperties.Services;
using Obrabex.ControlLibraries.PackageProperties.ViewModels;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.ControlLibraries.PackageProperties
{
    /// <summary>
    /// Properties and files of the package named by MediaId. Before it leaves an edited package it
    /// raises ShouldSaveEvent (bubbling); a handler sets IsAccepted on the args to have it saved.
    /// </summary>
    public partial class PackageProperties : UserControl
    {
        public static readonly RoutedEvent ShouldSaveEvent = EventManager.RegisterRoutedEvent(
            "ShouldSave", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PackageProperties));

        public static readonly DependencyProperty MediaIdProperty = DependencyProperty.Register(
            nameof(MediaId), typeof(MediaId), typeof(PackageProperties),
            new PropertyMetadata(null, (d, e) => ((PackageProperties)d).Show((MediaId)e.NewValue)));

        private IPackagePropertiesService _packagePropertiesService;
        private PackagePropertiesViewModel _model;

        public PackageProperties()
        {
            InitializeComponent();
            Unloaded += (sender, args) => OfferSave();
        }

        public MediaId MediaId
        {
            get => (MediaId)GetValue(MediaIdProperty);
            set => SetValue(MediaIdProperty, value);
        }

        public void ConfigureControl(IPackagePropertiesService packagePropertiesService)
        {
            _packagePropertiesService = packagePropertiesService;
            Show(MediaId);
        }

        private void Show(MediaId mediaId)
        {
            // Runs before _model is replaced, so the prompt still concerns the package being left.
            OfferSave();
            // A null service or MediaId leaves the control with no data context, so nothing binds.
            _model = _packagePropertiesService == null || mediaId == null ? null : new PackagePropertiesViewModel(_packagePropertiesService, mediaId);
            Root.DataContext = _model;
        }

        private void OfferSave()
        {
            if (_model == null || !_model.HasChanges)
            {
                return;
            }

            // IsAccepted starts false, so with no handler, or one that declines, the edits are not
            // saved and are lost when the model is replaced.
            var args = new ShouldSaveEventArgs(ShouldSaveEvent, this);
            RaiseEvent(args);
            if (args.IsAccepted)
            {
                _model.Save();
            }
        }
    }

    /// <summary>
    /// Args of ShouldSaveEvent: the handler reports the user's answer in IsAccepted.
    /// </summary>
    public sealed class ShouldSaveEventArgs : RoutedEventArgs, IAcceptUserInteraction
    {
        public ShouldSaveEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }

        public bool IsAccepted { get; set; }
    }
}
