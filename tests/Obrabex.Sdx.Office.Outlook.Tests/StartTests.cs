using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text.RegularExpressions;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using Autofac.Util.Cache;
using Obrabex.ControlLibraries.DialogViews;
using Obrabex.ControlLibraries.DialogViews.Data;
using Obrabex.ControlLibraries.DialogViews.Models;
using Obrabex.ControlLibraries.ViewHost.Services;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook;
using Obrabex.Sdx.Office.Outlook.OperationalModes;
using Obrabex.Sdx.Office.Outlook.OperationalModes.EmailManagement;
using Obrabex.Sdx.Office.Outlook.Pipeline.Builders;
using Obrabex.Sdx.Office.Outlook.SecureMail;
using Obrabex.Sdx.Office.Outlook.SecureMail.Dem;
using OutlookStandIn;
using Xunit;

/// <summary>
/// The container as the add-in's start builds it: <see cref="SwitchAddin.Register"/> and <see cref="SwitchAddin.Build"/> are the
/// code Start runs. Mono has no WPF: its lazy Assembly.DefinedTypes lets the ReflectionTypeLoadException that Autofac's scan
/// catches on .NET Framework escape, and a type that holds a WPF type can't be loaded. So each scan gets the types Autofac
/// takes on .NET Framework less those, and a registration that fails on a WPF assembly is left out (named in LeftOut).
/// </summary>
public sealed class StartFixture : IDisposable
{
    private static readonly string[] Wpf = { "PresentationFramework", "PresentationCore", "WindowsFormsIntegration" };
    private readonly CommonServiceLocator.IServiceLocator _packagers = Obrabex.Sdx.PackageProcessor.Internal.BasePackager.Locator;
    public readonly List<string> LeftOut = new List<string>();
    public readonly UserAtDialogHost User = new UserAtDialogHost();
    public readonly IContainer Container;

    public StartFixture() : this(null) { }

    /// <summary>The same container, with <paramref name="replace"/>'s registrations after the start's (a test's stand-ins for what Mono can't run).</summary>
    internal StartFixture(Action<ContainerBuilder> replace)
    {
        var builder = new ContainerBuilder();
        SwitchAddin.Register(builder);
        LeaveOutWhatNeedsWpf(builder);
        // The WPF dialog host (ObrabexView) is left out: the user answers its prompts here.
        builder.RegisterInstance((IShowAsDialog)User.GetTransparentProxy());
        replace?.Invoke(builder);
        Container = SwitchAddin.Build(builder);
    }

    private void LeaveOutWhatNeedsWpf(ContainerBuilder builder)
    {
        var scans = ReflectionCacheSet.Shared.GetOrCreateCache<ReflectionCacheAssemblyDictionary<Assembly, IEnumerable<Type>>>("AssemblyScanAllowedTypes");
        var callbacks = (List<DeferredCallback>)typeof(ContainerBuilder).GetField("_configurationCallbacks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(builder);
        foreach (var callback in callbacks)
        {
            var register = callback.Callback;
            callback.Callback = registry =>
            {
                try { register(registry); }
                catch (ReflectionTypeLoadException e) when (e.LoaderExceptions.All(NeedsWpf))
                {
                    // Autofac's scan takes the concrete classes that are not delegates or compiler-generated (named "<…").
                    scans[e.Types.First(t => t != null).Assembly] = e.Types.Where(t => t != null && !t.Name.StartsWith("<") && Loads(t)
                        && t.IsClass && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t)).ToList();
                    register(registry);
                }
                catch (TypeLoadException e) when (NeedsWpf(e)) { LeftOut.Add(e.TypeName); }
            };
        }
    }

    private static bool NeedsWpf(Exception e)
    {
        if (Wpf.Any(e.Message.Contains)) return true;
        // A type whose load failed before is named only: "Invalid type X for instance field …".
        var failed = Regex.Match(e.Message, @"^Invalid type (\S+) for instance field");
        return failed.Success && !Loads(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(failed.Groups[1].Value.Replace('/', '+'))).First(t => t != null));
    }

    /// <summary>Loads the type with its base and fields, which Mono does only on such a use.</summary>
    private static bool Loads(Type type)
    {
        try { return typeof(object).IsAssignableFrom(type); }
        catch (TypeLoadException e) when (NeedsWpf(e)) { return false; }
    }

    public void Dispose()
    {
        Container.Dispose();
        // 036 hands the first container built in this process to the packagers: the other tests' containers take it back.
        Obrabex.Sdx.PackageProcessor.Internal.BasePackager.Locator = _packagers;
    }

    /// <summary>Plays the user at the dialog host: records each prompt and closes the mechanism choice without choosing.</summary>
    public sealed class UserAtDialogHost : RealProxy
    {
        public readonly List<string> Prompts = new List<string>();
        public IMechanismData Mechanisms;

        public UserAtDialogHost() : base(typeof(IShowAsDialog)) { }

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            Prompts.Add(call.MethodName);
            if (call.MethodName == nameof(IShowAsDialog.SelectDemMechanism))
            {
                Mechanisms = (IMechanismData)call.Args[0];
                ((IDialogResults<Mechanism>)call.Args[1]).CancelClick(null);
            }
            return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
        }
    }
}

[Collection("add-in")]
public sealed class StartTests : IClassFixture<StartFixture>
{
    private readonly StartFixture _start;
    private readonly Application _outlook;

    public StartTests(StartFixture start, AddInFixture addIn)
    {
        _start = start;
        _outlook = (Application)addIn.AddIn.Application;
    }

    [Fact]
    public void Start_BuildsItsContainer_AndResolvesWhatItStartsWith()
    {
        var c = _start.Container;
        Assert.Equal(new[] { "Obrabex.ControlLibraries.ViewHost.Services.ObrabexView", "Obrabex.Sdx.Office.Outlook.SecureMail.Dem.AnalysisLauncher" }, _start.LeftOut);
        Assert.IsType<EmailManager>(c.Resolve<IOperationalMode>());
        foreach (var service in new[]
        {
            typeof(Obrabex.Common.Diagnostics.ITraceSource<Obrabex.Sdx.Office.Outlook.Diagnostics.AddinEventIds>),
            typeof(Obrabex.Sdx.PackageProcessor.IPackagerServices), typeof(Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces.ISignOutLock),
            typeof(Obrabex.Libraries.SessionManagement.IEsiSession), typeof(GalaSoft.MvvmLight.Messaging.IMessenger),
            typeof(Obrabex.Sdx.Office.Outlook.Internal.Interfaces.IPolicyProvider), typeof(Obrabex.ControlLibraries.Dialogs.Contracts.IDialogLauncher),
            typeof(Obrabex.Libraries.Registrar.Contract.IEsiRegistry), typeof(Obrabex.Sdx.Office.Outlook.Analytic.Journey.IOutlookJourney),
            typeof(Obrabex.Libraries.ServiceConnections.Rbp.IClearableCache), typeof(Obrabex.Libraries.Configuration.PolicySettings.IPreventSettings),
            typeof(Obrabex.Libraries.Configuration.PolicySettings.IRibbonSettings), typeof(Obrabex.Libraries.Configuration.PolicySettings.ILftSettings),
            typeof(Obrabex.Libraries.Configuration.PolicySettings.IGatewaySettings),
            typeof(Obrabex.Sdx.Office.Outlook.Internal.ActivityMonitoring.OutlookActivityMonitor),
            typeof(Obrabex.Sdx.Office.Outlook.Dialogs.OutlookToggle.RegistryEventWatcher),
        })
        {
            Assert.NotNull(c.Resolve(service));
        }
    }

    [Fact]
    public void LargeFileSend_CreatesTheTaskThatTheTaskManagerTracks()
    {
        var id = Guid.NewGuid();
        var task = OutlookLargeFileTaskBuilder.Create().WithId(id).WithRemoveOnComplete(true).Build();

        var tracked = task.ToTaskInformation();
        Assert.Equal(id, tracked.Id);
        Assert.Equal(Obrabex.Libraries.TaskManager.TaskTypes.OutlookLft, tracked.TaskType);
    }

    // OK on a chosen mechanism hands back a 007 Mechanism, whose Image is a WPF ImageSource: that step is left to the reading,
    // as is the RBP pane's registration for its messages (RbpSideRegion hosts WPF through WindowsFormsIntegration).
    [Fact]
    public void UserSelectedMechanism_IsAskedOfTheUser_AndNoneIsTakenWhenTheUserCancels()
    {
        var active = new ActiveDEMInfo { SkipWizard = true, MessageText = "Choose how to send" };
        active.Add(new ActiveDEMElement { Enabled = true, Mechanism = new DataExchangeMechanism { Id = "dem1", Name = "Email" } });

        var demInfo = new UserSelectionDemInfo(active, null).GenerateDemInfo();

        Assert.Null(demInfo);
        Assert.Equal(new[] { "SetActiveWindow", "SelectDemMechanism", "CloseDialog" }, _start.User.Prompts);
        Assert.Equal("Choose how to send", _start.User.Mechanisms.InfoPanelData.Message);
    }

    [Fact]
    public void ExplorerWrapper_PreviewsTheSelectedSwitchMail_ThroughItsModel()
    {
        var mode = _start.Container.Resolve<IOperationalMode>();
        var explorer = new Explorer("Inbox");
        mode.OnNewExplorer(explorer);
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".switch");
        File.WriteAllText(file, "not a package");
        var mail = new MailItem(_outlook) { Subject = "Q3" };
        mail.Attachments.Add(file);

        var viewModel = mode.GetWrapperForExplorer(explorer).PreviewViewModel;
        viewModel.Update(OutlookPreviewModel.Create(mail, ref viewModel)).Wait();
        File.Delete(file);

        // The package opener read the attachment, which holds no container.
        Assert.Equal(PreviewState.Error, viewModel.State);
        Assert.Equal("Not a container", ((Obrabex.ControlLibraries.PreviewPane.ViewModels.SdxErrorViewModel)viewModel.Content).Message);
    }

    [Fact]
    public void InlineResponseClose_PassesOverAnInspectorsEmailThatHasNoWrapperYet()
    {
        var mode = _start.Container.Resolve<IOperationalMode>();
        var explorer = new Explorer("Inbox");
        mode.OnNewExplorer(explorer);
        // What OutlookHandlerFactory does for a new inspector before its handler wraps the mail (InspectorHandler
        // itself ends in Marshal.ReleaseComObject, which needs COM).
        _start.Container.Resolve<IEmailStore>().CreateNewEmail();

        explorer.EndInlineResponse();
    }
}
