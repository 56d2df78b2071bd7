/*
 * Runs the ribbon and settings code against a real signed-in session. SignedInRibbon points the
 * libraries at a local SOAP server, whose Answer method serves ping, tokens and policy
 * synchronisation. It signs in with a saved refresh token, waits until a classification policy has
 * arrived, and then hands the ribbon the services it needs. One fixture instance is shared by
 * every test in RibbonAndSettingsTests, so the session, ribbon, Syncs counter and token-cache
 * probe carry over from test to test. The tests call ribbon callbacks directly and check their
 * results, the registry values they write and the diagnostic report the container produces.
 */
using Obrabex.Sdx.ClientServer.CSLib.Tests;
using System.Reflection;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Autofac;
using GalaSoft.MvvmLight.Messaging;
using Registry = Microsoft.Win32.Registry;
using Obrabex.Common.Crypto;
using Obrabex.Common.Diagnostics;
using Obrabex.ControlLibraries.Authentication.Extensions.DependencyInjection;
using Obrabex.ControlLibraries.Authentication.Services.Token;
using Obrabex.ControlLibraries.DynamicTextControl.Extensions.DependencyInjection;
using Obrabex.Libraries.Configuration.Extensions.DependencyInjection;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Core.Logging;
using Obrabex.Libraries.Diagnostics.Extensions.DependencyInjection;
using Obrabex.Libraries.HealthCentre.Diagnostics;
using Obrabex.Libraries.HealthCentre.Extensions.DependencyInjection;
using Obrabex.Libraries.MachineEnvironments;
using Obrabex.Libraries.MachineEnvironments.Extensions.DependencyInjection;
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Libraries.Registrar.Extensions.DependencyInjection;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SessionManagement.Extensions.DependencyInjection;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Views;
using Obrabex.Sdx.Office.Outlook.Wrappers;
using OutlookStandIn;
using Xunit;

/// <summary>The session signed in against a SOAP listener on 127.0.0.1, and the ribbon given the services the add-in's start hands it.</summary>
public sealed class SignedInRibbon : IDisposable
{
    public const string Upn = "alice@example.com";
    /// <summary>
    /// A per-fixture folder that the XDG variables point into and that Dispose deletes.
    /// </summary>
    private readonly string _home = Path.Combine(Path.GetTempPath(), "outlook-ribbon-" + Guid.NewGuid().ToString("N"));
    private readonly SoapServer _server;
    public readonly string Host;
    /// <summary>
    /// Counts Synchronize calls. The server's threads raise it with Interlocked, and tests read it
    /// to see a refresh reach the server.
    /// </summary>
    public int Syncs;
    public readonly IContainer Container;
    public readonly SwitchRibbon Ribbon = new SwitchRibbon();
    public readonly RibbonUI Ui = new RibbonUI();
    public readonly Messenger Messenger = new Messenger();

    public SignedInRibbon()
    {
        // The XDG locations are set before the container is built, so data and config that the
        // libraries keep through these variables land under _home instead of the user's own
        // folders.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_home, "local"));
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "roaming"));
        // The answer depends only on the operation name; the request body is ignored.
        _server = new SoapServer((op, request) => Answer(op));
        Host = _server.Url;

        var builder = new ContainerBuilder();
        builder.AddAuthentication().AddDiagnostics().AddMachineEnvironments().AddRegistrar().AddSessionManagement()
            .AddConfiguration().AddDynamicTextControl().AddHealthCentre();
        // PreserveExistingDefaults keeps any ITraceSource<CoreEventIds> registered by the modules
        // as the default. The null source is used only when none is registered.
        builder.RegisterInstance(new NullTraceSource<CoreEventIds>()).As<ITraceSource<CoreEventIds>>().PreserveExistingDefaults();
        // These providers are registered under all their interfaces, and the health-report test
        // reads what they contribute to the report.
        foreach (var provider in new[] { typeof(AddinVersionProvider), typeof(OutlookVersionProvider), typeof(OutlookComAddInProvider), typeof(WebView2VersionProvider),
                     typeof(SwitchRegistryKeyProvider), typeof(ConfigurationGroupDataProvider), typeof(UserAccountProvider) })
            builder.RegisterType(provider).AsImplementedInterfaces();
        Container = builder.Build();
        // The host must be set before sign-in so the session connects to the local server.
        Container.Resolve<IEsiServerConfiguration>().EsiHost = Host;
        // The saved refresh token has AutoSignIn set and SSO mode None, and is protected with the
        // computer appended, for Authentication below to use.
        Container.Resolve<IPersistentRefreshTokenFactory>().Save(new PersistentRefreshToken(
            Secret.FromString(SignedInSession.Token(Upn, "Refresh", 60)).Protect(SecretProtection.AppendComputer)) { Mode = ClientSsoMode.None, AutoSignIn = true });
        Session.Perform().Authentication(Upn);
        // Waits until the session is signed in and connected and a Synchronize has delivered a
        // classification policy, since the ribbon and the menu tests read that policy.
        SignedInSession.Wait(() => Session.SessionStatus().IsSignedIn && Session.SessionStatus().IsConnected && Session.Policies().GetClassificationPolicy() != null);

        // TokenCache is passed as the ribbon's clearable cache so tests can count clears. Although
        // it is declared further down, as a field initializer it is already set when the
        // constructor body runs.
        Ribbon.ConfigureServices(null, new SignOutLock(), Session, Messenger, new PolicyProvider(Session), null, Container.Resolve<IEsiRegistry>(), null,
            TokenCache, Container.Resolve<IPreventSettings>(), Container.Resolve<IRibbonSettings>(), Container.Resolve<ILftSettings>(), Container.Resolve<IGatewaySettings>());
        Ribbon.RibbonLoad(Ui);
    }

    /// <summary>
    /// The session is resolved from the container on each access.
    /// </summary>
    public IEsiSession Session => Container.Resolve<IEsiSession>();

    public readonly RbpTokenCacheProbe TokenCache = new RbpTokenCacheProbe();

    private string Answer(string op)
    {
        switch (op)
        {
            case "Ping": return SoapServer.Result(op, "pong");
            case "GetToken": return SoapServer.Result(op, SignedInSession.Token(Upn, "Full", 10));
            case "Synchronize":
                Interlocked.Increment(ref Syncs);
                var policy = new ClassificationPolicy { ShowRestrictions = true };
                // Four labels: two shown top-level labels, a sub-label whose name sits under the
                // "Internal\" group, and one hidden from the mail client, which the menu must
                // leave out.
                policy.Labels.AddRange(new[]
                {
                    new SecurityLabel { Id = "pub", Name = "Public", Description = "pub mail", ShowInEmailClient = true },
                    new SecurityLabel { Id = "int", Name = "Internal\\", Description = "int mail", ShowInEmailClient = true },
                    new SecurityLabel { Id = "hr", Name = "Internal\\HR", Description = "hr mail", ShowInEmailClient = true },
                    new SecurityLabel { Id = "old", Name = "Old", ShowInEmailClient = false },
                });
                // Both the account version and the policy Id carry the current Syncs count, e.g.
                // a3 and c3 on the third sync, so every sync returns values different from the
                // last. The policy travels as Base64 of its serialized bytes, and the next refresh
                // is due an hour later.
                return SoapServer.Result(op,
                    $"<Version><AccountVersion>a{Syncs}</AccountVersion></Version><TimeStampUtc>{DateTime.UtcNow:o}</TimeStampUtc>" +
                    $"<RefreshAfterUtc>{DateTime.UtcNow.AddHours(1):o}</RefreshAfterUtc><NewPolicies><EncodedPolicy><PolicyType>{Policy.GetPolicyTypeFromType(typeof(ClassificationPolicy))}</PolicyType>" +
                    $"<Id>c{Syncs}</Id><Data>{Convert.ToBase64String(policy.Serialize())}</Data></EncodedPolicy></NewPolicies><MustChangePassword>false</MustChangePassword>" +
                    "<AccountInformation><UserId>7d0c8e4a-53d5-4d55-9a43-9a6f0b8b1e01</UserId><DisplayName>Alice</DisplayName><OrganizationId>5e0c8e4a-53d5-4d55-9a43-9a6f0b8b1e02</OrganizationId><OrganizationCode>OC</OrganizationCode><OrganizationName>Org</OrganizationName></AccountInformation>");
            default:
                // Any other operation gets a SOAP fault whose reason is GeneralFailure.
                return "<s:Fault><s:Code><s:Value>s:Receiver</s:Value></s:Code><s:Reason><s:Text xml:lang=\"en\">GeneralFailure</s:Text></s:Reason></s:Fault>";
        }
    }

    public void Dispose()
    {
        // The session is ended first because it is resolved from the container that is disposed
        // next.
        Session.EndSession();
        Container.Dispose();
        _server.Dispose();
        if (Directory.Exists(_home)) Directory.Delete(_home, true);
    }
}

/// <summary>The ribbon's token cache: 033's is internal, so the test sees the clear through this one.</summary>
public sealed class RbpTokenCacheProbe : Obrabex.Libraries.ServiceConnections.Rbp.IClearableCache
{
    public int Clears;
    /// <summary>
    /// Interlocked is used because the refresh calls this from its own thread.
    /// </summary>
    public void ClearCache() => Interlocked.Increment(ref Clears);
}

[Collection("add-in")]
public sealed class RibbonAndSettingsTests : IClassFixture<SignedInRibbon>
{
    private readonly SignedInRibbon _f;
    private readonly Application _outlook;

    public RibbonAndSettingsTests(AddInFixture addIn, SignedInRibbon fixture)
    {
        _outlook = (Application)addIn.AddIn.Application;
        _f = fixture;
    }

    [Fact]
    public void Callbacks_ShowSignedInSessionAndPolicy()
    {
        var ribbon = _f.Ribbon;
        var control = new RibbonControl("x", new Explorer("Inbox"));

        // The session is signed in, so the sign-in button is hidden. The display name comes from
        // the AccountInformation in the Synchronize reply.
        Assert.False(ribbon.IsSignInButtonVisible(control));
        Assert.True(ribbon.GetPoliciesButtonVisible(control) && ribbon.GetPoliciesButtonEnabled(control));
        Assert.True(ribbon.IsClassificationsDropDownMenuEnabled(control));
        Assert.True(ribbon.GetBackStageVisible(control));
        Assert.Equal("Alice", ribbon.GetUserAccountDisplayName(control));
        Assert.NotNull(ribbon.GetLastPolicySyncValue(control));
        Assert.True(ribbon.GetSessionButtonEnabled(control));
    }

    [Fact]
    public void ClassificationMenu_ListsShownLabels_GroupsSubLabels_AndItsIdsLeadBackToTheLabels()
    {
        var ribbon = _f.Ribbon;
        ribbon.IsClassificationsDropDownMenuEnabled(new RibbonControl("menu"));

        var menu = XElement.Parse(ribbon.GetClassificationsDropDownMenuContent(new RibbonControl("menu")));
        // The top level expects "lpub" as a button and "lint" as a dynamic menu that holds its
        // sub-labels. Ids are "l" followed by the label Id, and "old" is absent because it is
        // hidden.
        Assert.Equal(new[] { "button:lpub", "dynamicMenu:lint" }, menu.Elements().Select(e => e.Name.LocalName + ":" + (string)e.Attribute("id")));
        var group = menu.Elements().Last();
        // The sub-menu is requested with the group's own id and tag, as for a dynamicMenu
        // callback, and must hold only "lhr".
        var sub = XElement.Parse(ribbon.GetClassificationsSubMenuContent(new RibbonControl((string)group.Attribute("id"), tag: (string)group.Attribute("tag"))));
        Assert.Equal("lhr", (string)sub.Elements().Single().Attribute("id"));

        // Ids lead back to their labels: "lpub" gives the Name "Public" and "lhr" gives the
        // Description "hr mail".
        Assert.Equal("Public", ribbon.OnClassificationsDropDownMenuGetItemLabel(new RibbonControl("lpub")));
        Assert.Equal("hr mail", ribbon.OnClassificationsDropDownMenuGetItemDescription(new RibbonControl("lhr")));
    }

    [Fact]
    public void Resend_OfAnItemWithoutWrapper_RunsTheDefaultCommand()
    {
        // cancel starts true, so the assert shows the override set it to false and the built-in
        // Resend is left to run.
        var cancel = true;
        // The S/MIME message class stands for an item the add-in holds no wrapper for.
        var mail = new MailItem(_outlook) { MessageClass = "IPM.Note.SMIME" };

        _f.Ribbon.OnResendOverride(new RibbonControl("Resend", new Inspector(_outlook, mail, "Mail")), ref cancel);

        Assert.False(cancel);
    }

    [Fact]
    public void RefreshPolicies_ClearsTokens_Synchronises_WithNoStatusListener()
    {
        // No SessionStatusChange handler is attached, so the refresh raises its status change with
        // no listener.
        Assert.Null(_f.Session.SessionStatusChange);
        // A click while the last refresh still runs is ignored: clicking on until the second refresh has run
        // shows the first one's thread got through raising the status change.
        var syncs = _f.Syncs;
        var clears = _f.TokenCache.Clears;
        // The private flag is read by reflection to tell when a refresh thread has finished.
        var inProgress = typeof(SwitchRibbon).GetField("_policyRefreshInProgress", BindingFlags.NonPublic | BindingFlags.Instance);
        SignedInSession.Wait(() =>
        {
            _f.Ribbon.OnPoliciesButtonClick(new RibbonControl("policies"));
            // No refresh thread may outlive the test: the next tests read the policies it replaces.
            SignedInSession.Wait(() => !(bool)inProgress.GetValue(_f.Ribbon));
            // Clicks repeat until clears and syncs have each risen by two or more since the start,
            // e.g. Syncs from 5 to 7.
            return _f.TokenCache.Clears >= clears + 2 && _f.Syncs >= syncs + 2;
        });
    }

    [Fact]
    public void AutomaticDecryption_Checkbox_WritesTheUserSetting_AndReadsItBack()
    {
        var ribbon = _f.Ribbon;
        var control = new RibbonControl("autoDecrypt");
        const string path = @"Software\Obrabex\Switch", name = "OutlookMessageProtection";
        // The value is read, changed and restored inside one HkcuLock scope.
        using (new HkcuLock())
        {
            // The user's existing value is kept for the finally block, or null if the key or value
            // is missing.
            var saved = Registry.CurrentUser.OpenSubKey(path)?.GetValue(name);
            try
            {
                // The sequence true, false, true checks both directions of the change. Each time,
                // the stored 1 or 0 and the checkbox state read back must match.
                foreach (var pressed in new[] { true, false, true })
                {
                    ribbon.CheckBoxMessageProtectionSet(control, pressed);
                    Assert.Equal(pressed ? 1 : 0, Registry.CurrentUser.OpenSubKey(path).GetValue(name));
                    Assert.Equal(pressed, ribbon.CheckBoxMessageProtectionIsPressed(control));
                }
            }
            finally
            {
                // Restores the earlier value, or removes the test's value when there was none.
                // DeleteValue with false does not throw if the value is already gone.
                using (var key = Registry.CurrentUser.CreateSubKey(path))
                    if (saved == null) key.DeleteValue(name, false);
                    else key.SetValue(name, saved);
            }
        }
    }

    [Fact]
    public void Links_PointAtTheSignedInServer_AndCopyrightCarriesThisYear()
    {
        Assert.Equal("https://" + _f.Host + "/ui", _f.Ribbon.GetEsiUrlLabel(new RibbonControl("esi")));
        Assert.Contains(DateTime.Today.Year.ToString(), _f.Ribbon.GetCopyrightText(new RibbonControl("copyright")));
    }

    [Fact]
    public void HealthReport_CarriesWhatTheAddInsProvidersGive()
    {
        // The COM add-in list is cleared and one add-in built with false is added, which the
        // report must list under "disabled".
        _outlook.COMAddIns.Clear();
        _outlook.COMAddIns.Add(new ComAddIn("Other.Addin", "Other", false));

        var report = _f.Container.Resolve<IDiagnosticReportGenerator>().GenerateReport();

        Assert.True(report.IsSuccess, report.Fault?.Problem);
        // report.Value is the path of the JSON file the generator wrote. The test reads it and
        // then deletes it so files do not pile up in temp.
        var json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(report.Value));
        File.Delete(report.Value);
        Assert.StartsWith("16.0", (string)json["environment"]["outlookVersion"]);
        Assert.Equal("Other.Addin", (string)json["outlookComAddIns"]["disabled"][0]["progId"]);
        // The organisation name "Org" comes from the AccountInformation in the Synchronize reply.
        Assert.Equal("Org", (string)json["userAccount"]["Organisation"]["Name"]);
        Assert.NotEmpty((Newtonsoft.Json.Linq.JArray)json["configurationSettings"]);
        Assert.NotEmpty((Newtonsoft.Json.Linq.JArray)json["switchRegistryKeys"]["expectedRegistryKeys"]);
    }
}
