/*
 * Entry point of the Outlook add-in. The constructor publishes itself and the factory in Globals
 * and hooks Startup and Shutdown. Start builds the Autofac container, hands its locator to the
 * classes that use static locators, configures the ribbon with resolved services, resolves the
 * operational mode and hooks it to new explorers and inspectors, registers four Add-in Express
 * form regions, then starts activity monitoring, ingestion and the toggle watcher. Shutdown undoes
 * this in roughly reverse order. Trace and the other helpers are no-ops on what Start never
 * created.
 */
namespace Obrabex.Sdx.Office.Outlook
{
    using System;
    using Autofac;
    using AddinExpress.OL;
    using CommonServiceLocator;
    using Microsoft.Office.Interop.Outlook;
    using Obrabex.Common.Diagnostics;
    using Obrabex.Libraries.Core;
    using Obrabex.Sdx.Office.Outlook.Diagnostics;
    using Obrabex.Sdx.Office.Outlook.Extensions.DependencyInjection;
    using Obrabex.Sdx.Office.Outlook.Internal;
    using Obrabex.Sdx.Office.Outlook.OperationalModes;
    using Obrabex.Sdx.Office.Outlook.Views;
    using Obrabex.ControlLibraries.Authentication.Extensions.DependencyInjection;
    using Obrabex.ControlLibraries.DialogViews;
    using Obrabex.ControlLibraries.Dialogs.Extensions.DependencyInjection;
    using Obrabex.ControlLibraries.DynamicTextControl.Extensions.DependencyInjection;
    using Obrabex.ControlLibraries.PackageList.Extensions.DependencyInjection;
    using Obrabex.ControlLibraries.PackageProperties.Extensions.DependencyInjection;
    using Obrabex.ControlLibraries.PreviewPane.Extensions.DependencyInjection;
    using Obrabex.ControlLibraries.UserDialogs.Extensions.DependencyInjection;
    using Obrabex.ControlLibraries.ViewHost.Services;
    using Obrabex.libraries.OutlookDeveloperFramework.Extensions.DependencyInjection;
    using Obrabex.Libraries.Configuration.Extensions.DependencyInjection;
    using Obrabex.Libraries.Core.Extensions.DependencyInjection;
    using Obrabex.Libraries.DemProcessor.Extensions.DependencyInjection;
    using Obrabex.Libraries.Diagnostics.Extensions.DependencyInjection;
    using Obrabex.Libraries.FileOperations.Extensions.DependencyInjection;
    using Obrabex.Libraries.HealthCentre.Extensions.DependencyInjection;
    using Obrabex.Libraries.Ingestion.Extensions.DependencyInjection;
    using Obrabex.Libraries.MachineEnvironments.Extensions.DependencyInjection;
    using Obrabex.Libraries.Packages.Extensions.DependencyInjection;
    using Obrabex.Libraries.ProtectionAbstraction.Extensions.DependencyInjection;
    using Obrabex.Libraries.Registrar.Extensions.DependencyInjection;
    using Obrabex.Libraries.ServiceConnections.Extensions.DependencyInjection;
    using Obrabex.Libraries.SessionManagement.Extensions.DependencyInjection;
    using Obrabex.Libraries.SwitchPackager.Extensions.DependencyInjection;

    /// <summary>
    /// The VSTO add-in class: builds the container, the ribbon, the operational mode and the panes on
    /// Startup and releases them on Shutdown.
    /// </summary>
    public sealed partial class SwitchAddin : Microsoft.Office.Tools.Outlook.OutlookAddInBase, ISwitchAddin
    {
        /// <summary>
        /// Built in Start and disposed last in shutdown.
        /// </summary>
        private IContainer _container;
        /// <summary>
        /// Null until Start resolves it, so Trace does nothing before then.
        /// </summary>
        private ITraceSource<AddinEventIds> _trace;
        private SwitchRibbon _ribbon;
        /// <summary>
        /// Owns the form region items. Disposing it in shutdown removes them.
        /// </summary>
        private ADXOlFormsManager _formsManager;
        private RiskBasedProtection.Ingestion.IngestionStarter _ingestion;

        /// <summary>What the VSTO runtime does on load: publishes the factory and the add-in, then wires Startup/Shutdown.</summary>
        public SwitchAddin(Microsoft.Office.Tools.Outlook.Factory factory)
        {
            // Globals are set before anything else, so code reached through Globals during startup
            // finds this add-in.
            Globals.Factory = factory;
            Globals.SwitchAddin = this;
            InternalStartup();
        }

        internal IOperationalMode OperationalMode { get; private set; }

        internal DownloadLock DownloadLock { get; } = new DownloadLock();

        internal ADXOlFormsCollectionItem SdxPreviewPaneItem { get; private set; }

        internal ADXOlFormsCollectionItem SdxPreviewPaneInspectorItem { get; private set; }

        internal ADXOlFormsCollectionItem LargeFileTransferForms { get; private set; }

        internal ADXOlFormsCollectionItem RbpComposeSideRegion { get; private set; }

        internal void InternalStartup()
        {
            Startup += SwitchAddinStartup;
            Shutdown += SwitchAddinShutdown;
        }

        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            // VSTO asks for the ribbon before Startup runs, so the instance is created on first
            // call and reused. Start then configures this same object.
            return _ribbon ?? (_ribbon = new SwitchRibbon());
        }

        // A failure anywhere in the start is traced and shuts the add-in down.
        private void SwitchAddinStartup(object sender, EventArgs e) =>
            SafeExecutionBuilder.Create(isStartup: true).WithLoggingBeforeAndAfter().WithTimer().WithShutdownAddinOnFailure().Execute(_ => Start());

        /// <summary>Registers the library modules, the dialog host and the add-in's own services.</summary>
        internal static void Register(ContainerBuilder builder)
        {
            // Library modules are registered before the add-in's own types. In Autofac the last
            // registration of a service is its default, so the registrations below win over the
            // modules' ones.
            builder
                .AddCore()
                .AddDiagnostics()
                .AddConfiguration()
                .AddMachineEnvironments()
                .AddRegistrar()
                .AddSessionManagement()
                .AddServiceConnections()
                .AddProtectionAbstraction()
                .AddSwitchPackager()
                .AddDemProcessor()
                .AddFileOperations()
                .AddPackages()
                .AddIngestion()
                .AddHealthCentre()
                .AddUserDialogs()
                .AddDynamicTextControl()
                .AddAuthentication()
                .AddDialogs()
                .AddPackageProperties()
                .AddPackageList()
                .AddPreviewPane()
                .AddOutlookDeveloperFramework();
            builder.RegisterType<ObrabexView>().As<IShowAsDialog>().SingleInstance();
            builder.RegisterType<ConfigurationFactory>().As<IConfigurationFactory>().SingleInstance();
            builder.RegisterType<Dialogs.DialogService>().As<Dialogs.IDialogService>().SingleInstance();
            // Registers the rest of the add-in's services.
            new Bootstrapper().Register(builder);
        }

        /// <summary>Builds the container and hands it to CommonServiceLocator and to the classes that keep a locator of their own.</summary>
        internal static IContainer Build(ContainerBuilder builder)
        {
            // The lambda hands out this one locator, so ServiceLocator.Current is the same object
            // everywhere.
            var container = builder.Build();
            var locator = new Internal.AutofacServiceLocator(container);
            ServiceLocator.SetLocatorProvider(() => locator);
            // The classes that keep a locator of their own get the container's.
            Obrabex.Sdx.PackageProcessor.PackageOpener.ServiceLocator = Obrabex.Sdx.PackageProcessor.PackageInfo.Locator = locator;
            TaskDialogs.ServiceLocator = SdxBaseOperationalMode.ServiceLocator = locator;
            Wrappers.SdxMailItemWrapper.ServiceLocator = Wrappers.SdxInspectorWrapper.ServiceLocator = Wrappers.SdxAppointmentWrapper.ServiceLocator = locator;
            SecureMail.Tasks.OutlookLargeFileTask.ServiceLocator = SecureMail.Dem.UserSelectionDemInfo.ServiceLocator = Wrappers.SdxExplorerWrapper.ServiceLocator = locator;
            return container;
        }

        private void Start()
        {
            // Captures the current dispatcher, which is Outlook's UI thread because Startup runs
            // there, before any view model needs it.
            GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();
            var builder = new ContainerBuilder();
            Register(builder);
            // Must run before the pane locators are set, because ServiceLocator.Current works only
            // once Build has set the provider.
            _container = Build(builder);
            // So do the panes: Add-in Express regions that host WPF, kept apart from Build, whose classes load without WPF.
            SdxPreviewPane.ServiceLocator = LftMailItemSide.ServiceLocator = RbpSideRegion.ServiceLocator = ServiceLocator.Current;
            _trace = _container.Resolve<ITraceSource<AddinEventIds>>();
            // Gets the trace just resolved, so it is created after the container.
            _ingestion = new RiskBasedProtection.Ingestion.IngestionStarter(_trace);
            ((SwitchRibbon)CreateRibbonExtensibilityObject()).ConfigureServices(
                _container.Resolve<Obrabex.Sdx.PackageProcessor.IPackagerServices>(), _container.Resolve<Wrappers.Interfaces.ISignOutLock>(),
                _container.Resolve<Obrabex.Libraries.SessionManagement.IEsiSession>(), _container.Resolve<GalaSoft.MvvmLight.Messaging.IMessenger>(),
                _container.Resolve<Internal.Interfaces.IPolicyProvider>(), _container.Resolve<Obrabex.ControlLibraries.Dialogs.Contracts.IDialogLauncher>(),
                _container.Resolve<Obrabex.Libraries.Registrar.Contract.IEsiRegistry>(), _container.Resolve<Analytic.Journey.IOutlookJourney>(),
                _container.Resolve<Obrabex.Libraries.ServiceConnections.Rbp.IClearableCache>(), _container.Resolve<Obrabex.Libraries.Configuration.PolicySettings.IPreventSettings>(),
                _container.Resolve<Obrabex.Libraries.Configuration.PolicySettings.IRibbonSettings>(), _container.Resolve<Obrabex.Libraries.Configuration.PolicySettings.ILftSettings>(),
                _container.Resolve<Obrabex.Libraries.Configuration.PolicySettings.IGatewaySettings>());

            // Resolved before the form regions and event hooks that rely on it.
            OperationalMode = _container.Resolve<IOperationalMode>();
            _formsManager = new ADXOlFormsManager();
            // The reading pane goes to explorers only. The other three regions appear only in
            // inspectors.
            SdxPreviewPaneItem = AddForm(typeof(SdxPreviewPane), true, false);
            SdxPreviewPaneInspectorItem = AddForm(typeof(SdxPreviewPaneInspector), false, true);
            LargeFileTransferForms = AddForm(typeof(LftMailItemSide), false, true);
            RbpComposeSideRegion = AddForm(typeof(RbpSideRegion), false, true);

            // Unhooked in shutdown with the same method group, which removes these handlers.
            Application.Explorers.NewExplorer += OperationalMode.OnNewExplorer;
            Application.Inspectors.NewInspector += OperationalMode.OnNewInspector;
            // Outlook raises no NewExplorer for the window already open at startup, so it is
            // passed to the operational mode directly. There may be none, for example when Outlook
            // starts without a window.
            var explorer = Application.ActiveExplorer();
            if (explorer != null)
            {
                OperationalMode.OnNewExplorer(explorer);
            }

            // V2 ingestion holds off while a window of Outlook is active: the monitor tells the rate
            // controller. A policy synchronisation starts ingestion again when its settings change.
            _container.Resolve<Internal.ActivityMonitoring.OutlookActivityMonitor>().Attach(Application);
            // Runs last in Start, after the monitor is attached.
            StartIngestion();
            // The Outlook on/off toggle is watched off the UI thread, as the watcher asks.
            var toggleWatcher = _container.Resolve<Dialogs.OutlookToggle.RegistryEventWatcher>();
            // Started without awaiting, so Start doesn't wait for the watcher and its failures are
            // not seen here.
            System.Threading.Tasks.Task.Run(() => toggleWatcher.Watch());
        }

        /// <summary>Starts RBP ingestion with the settings the policy gives now, unless they are the ones it runs with.</summary>
        internal void StartIngestion()
        {
            // Does nothing before Start creates the starter.
            _ingestion?.Start(Application.Session, RiskBasedProtection.Ingestion.IngestionSettingsFactory.Create(_container.Resolve<Internal.Interfaces.IPolicyProvider>()),
                ServiceLocator.Current);
        }

        private ADXOlFormsCollectionItem AddForm(Type formType, bool forExplorers, bool forInspectors)
        {
            // One collection item per form type. The flags decide whether it appears in explorers,
            // inspectors or both.
            var item = new ADXOlFormsCollectionItem { FormType = formType, ForExplorers = forExplorers, ForInspectors = forInspectors };
            _formsManager.Items.Add(item);
            return item;
        }

        internal void SwitchAddinShutdown(object sender, EventArgs e)
        {
            // Null when Start failed before resolving the mode, and then there is nothing to
            // unhook or release.
            if (OperationalMode != null)
            {
                Application.Explorers.NewExplorer -= OperationalMode.OnNewExplorer;
                Application.Inspectors.NewInspector -= OperationalMode.OnNewInspector;
                OperationalMode.ReleaseAllWrappers();
            }
            // Ingestion stops before the container it resolves from is disposed.
            _ingestion?.Stop();
            _formsManager?.Dispose();
            _container?.Dispose();
        }

        internal void Trace(AddinEventIds id, params object[] args)
        {
            _trace?.Trace(id, args);
        }

        internal void TraceFault(Fault fault)
        {
            // Missing source details are traced as null.
            Trace(AddinEventIds.GenericFault, fault.Code, fault.Problem, fault.Source?.MemberName, fault.Source?.SourceFilePath, fault.Source?.SourceLineNumber);
        }

        internal void InvalidateRibbon()
        {
            _ribbon?.Invalidate();
        }

        public void RefreshSwitchRibbon()
        {
            // Public route for callers that only know ISwitchAddin.
            InvalidateRibbon();
        }

        internal object GetMapiObject()
        {
            // Every MAPIOBJECT access is traced with the calling thread's name and id.
            Trace(AddinEventIds.NamespaceMapiObjectGet, System.Threading.Thread.CurrentThread.Name, System.Threading.Thread.CurrentThread.ManagedThreadId);
            return Application.Session.MAPIOBJECT;
        }
    }
}
