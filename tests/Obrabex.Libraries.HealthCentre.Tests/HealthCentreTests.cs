/*
 * Exercises the health centre's report, zip, log and resiliency-key services through a container
 * built by assembly scanning. Host supplies fixed environment data, and tests change the Outlook
 * version or ComFails to make a report section fail. RecordingTrace records the arguments of
 * traced faults. FailingLogProvider always fails, so log gathering's fault handling shows.
 * Generated files go to the temp folder and are deleted by each test, and registry changes are
 * made under HkcuLock and removed afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Autofac;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Bootstrapper;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.Core.Logging;
using Obrabex.Libraries.HealthCentre.Diagnostics;
using Obrabex.Libraries.HealthCentre.Diagnostics.Models;
using Obrabex.Libraries.HealthCentre.Extensions.ResiliencyKeys;
using Obrabex.Libraries.HealthCentre.Registry;
using Obrabex.Libraries.HealthCentre.ResiliencyKeys;
using Xunit;

public class HealthCentreTests
{
    /// <summary>
    /// The Outlook 16.0 resiliency key and its policy counterpart, both under HKCU.
    /// </summary>
    private const string Office = @"Software\Microsoft\Office\16.0\Outlook\Resiliency";
    private const string Policies = @"Software\Policies\Microsoft\Office\16.0\Outlook\Resiliency";

    /// <summary>Plays the add-in's (051) environment providers.</summary>
    private sealed class Host : IAddInVersionProvider, IOutlookVersionProvider, IWebView2VersionProvider,
        IOutlookComAddInProvider, ISwitchRegistryKeyProvider, IConfigurationGroupDataProvider, IUserAccountProvider
    {
        /// <summary>
        /// Mutable so a test can steer version-dependent sections before resolving services.
        /// </summary>
        public Version Outlook = new Version(16, 0, 1);
        public bool ComFails;
        public Version GetAddInVersion() => new Version(2, 1);
        public Version GetOutlookVersion() => Outlook;
        public Maybe<Version> GetWebView2Version() => Maybe<Version>.None();
        /// <summary>
        /// Throws when ComFails is set, making the COM add-in section fail.
        /// </summary>
        public IEnumerable<OutlookComAddIn> GetOutlookComAddIns() =>
            ComFails ? throw new InvalidOperationException("COM") : new[] { new OutlookComAddIn("A.Addin", "A", false) };
        public IEnumerable<SwitchRegistryKeyData> GetExpectedKeys() => new[] { new SwitchRegistryKeyData("Server", "x", "HKCU", true) };
        public IEnumerable<SwitchRegistryKeyData> GetUnexpectedKeys() => new SwitchRegistryKeyData[0];
        public IEnumerable<ConfigurationGroupData> GetConfigurationGroups() =>
            new[] { new ConfigurationGroupData("Mail", new[] { new ConfigurationSetting("Size", "Policy", 5) }) };
        public Maybe<UserAccount> GetUserAccount() =>
            new UserAccount("u1", "Standard", Maybe<DateTime>.None(), "GB", "o1", "OC", "Org");
    }

    /// <summary>
    /// Re-listing ITraceSource&lt;CoreEventIds&gt; makes the new Trace method the interface's
    /// implementation, so calls through the interface are recorded while other members come from
    /// NullTraceSource.
    /// </summary>
    private sealed class RecordingTrace : NullTraceSource<CoreEventIds>, ITraceSource<CoreEventIds>
    {
        public readonly List<object[]> Faults = new List<object[]>();
        public new void Trace(CoreEventIds code, params object[] arguments) => Faults.Add(arguments);
    }

    private sealed class FailingLogProvider : ILogProvider
    {
        public Result<IEnumerable<string>> GetLogs(LogProviderParameters parameters) =>
            new ValidationFault(FaultSource.Create(), "no logs");
    }

    private readonly Host _host = new Host();
    private readonly RecordingTrace _trace = new RecordingTrace();

    /// <summary>
    /// Builds a new container on each call. Host and trace are registered after the scan, so
    /// Autofac resolves them over any scanned registration for the same services.
    /// </summary>
    private T Resolve<T>()
    {
        var builder = new ContainerBuilder();
        DependencyLoader.ScanAssemblies(builder);
        builder.RegisterInstance(_host).AsImplementedInterfaces();
        builder.RegisterInstance(_trace).As<ITraceSource<CoreEventIds>>();
        // Added as one more log provider; the log test expects its fault to be traced and the
        // other providers' logs still to be returned.
        builder.RegisterType<FailingLogProvider>().As<ILogProvider>();
        return builder.Build().Resolve<T>();
    }

    /// <summary>Office 16's two resiliency keys in HKCU, the policy one with the given value name and data.</summary>
    private static void WithResiliencyKeys(string addinListName, string addinListData, Action check)
    {
        using (new HkcuLock())
        {
            using (var key = Registry.CurrentUser.CreateSubKey(Office + @"\DoNotDisableAddinList"))
                key.SetValue("Obrabex.Sdx.Office.Outlook", 1, RegistryValueKind.DWord);
            using (var key = Registry.CurrentUser.CreateSubKey(Policies + @"\AddinList"))
                key.SetValue(addinListName, addinListData);
            try
            {
                check();
            }
            finally
            {
                Registry.CurrentUser.DeleteSubKeyTree(Office);
                Registry.CurrentUser.DeleteSubKeyTree(Policies);
            }
        }
    }

    private static string UnhandledLog(int daysAgo)
    {
        // The name embeds the date as ddMMyy and the time 120000; daysAgo moves the date for the
        // age-window test.
        var path = Path.Combine(Path.GetTempPath(), $"switch-outlook-unhandled-{DateTime.Today.AddDays(-daysAgo):ddMMyy}-120000.log");
        File.WriteAllText(path, "crash");
        return path;
    }

    [Fact]
    public void GenerateReport_WritesEverySection()
    {
        // A successful report's value is the path of the JSON file written.
        var report = Resolve<IDiagnosticReportGenerator>().GenerateReport();

        Assert.True(report.IsSuccess, report.Fault?.Problem);
        var json = JObject.Parse(File.ReadAllText(report.Value));
        File.Delete(report.Value);
        Assert.Equal(new[] { "configurationSettings", "environment", "outlookComAddIns", "resiliencyKeys", "switchRegistryKeys", "userAccount" },
            json.Properties().Select(p => p.Name).OrderBy(n => n));
        Assert.Equal("missing", (string)json["environment"]["webView2Version"]);
        Assert.Equal("Mail", (string)json["configurationSettings"][0]["group"]);
        Assert.Equal("A.Addin", (string)json["outlookComAddIns"]["disabled"][0]["progId"]);
        Assert.Equal("Org", (string)json["userAccount"]["Organisation"]["Name"]);
        // Four rows: two resiliency keys, each read in both registry views.
        Assert.Equal(4, ((JArray)json["resiliencyKeys"]).Count);
    }

    [Fact]
    public void GenerateReport_MarksRightKeysConfigured_InBothViews()
    {
        WithResiliencyKeys("Obrabex.Sdx.Office.Outlook", "1", () =>
        {
            var report = Resolve<IDiagnosticReportGenerator>().GenerateReport();
            var json = JObject.Parse(File.ReadAllText(report.Value));
            File.Delete(report.Value);

            // The 32-bit rows come first; HKCU is not redirected, so they read the same keys.
            Assert.Equal(Enumerable.Repeat("ConfiguredAsExpected", 4), json["resiliencyKeys"].Select(k => (string)k["status"]));
        });
    }

    /// <summary>
    /// Outlook 12 or a failing COM query makes one section fail. The outer two codes are fixed, and
    /// the innermost code depends on which section failed.
    /// </summary>
    [Theory]
    [InlineData(12, false, 3759144961u)]
    [InlineData(16, true, 3759144963u)]
    public void GenerateReport_FailingSection_GivesGenerationFault(int outlookMajor, bool comFails, uint innerCode)
    {
        _host.Outlook = new Version(outlookMajor, 0);
        _host.ComFails = comFails;

        // Going through the zip generator, the zip's fault wraps the report's fault, which wraps
        // the failed section's fault.
        var fault = Resolve<IDiagnosticZipGenerator>().GenerateDiagnosticZip().Fault;

        Assert.Equal(3759144964u, fault.Code);
        Assert.Equal(3759144962u, fault.InnerFault.Value.Code);
        Assert.Equal(innerCode, fault.InnerFault.Value.InnerFault.Value.Code);
    }

    [Fact]
    public void GenerateDiagnosticZip_HoldsReportAndRecentLogs()
    {
        var log = UnhandledLog(0);
        var zip = Resolve<IDiagnosticZipGenerator>().GenerateDiagnosticZip();

        Assert.True(zip.IsSuccess, zip.Fault?.Problem);
        using (var archive = ZipFile.OpenRead(zip.Value))
        {
            var names = archive.Entries.Select(e => e.Name).ToArray();
            Assert.Contains(Path.GetFileName(log), names);
            // The report JSON is also left in the temp folder, so it is deleted by name here.
            var report = Assert.Single(names, n => n.StartsWith("Obrabex_Diagnostic_Report_") && n.EndsWith(".json"));
            File.Delete(Path.Combine(Path.GetTempPath(), report));
        }
        File.Delete(zip.Value);
        File.Delete(log);
    }

    [Fact]
    public void GetLogs_TakesLastSevenDays_AndTracesProviderFaults()
    {
        // A log from six days ago falls inside the seven-day window; one from seven days ago falls
        // outside it.
        var recent = UnhandledLog(6);
        var old = UnhandledLog(7);

        var logs = Resolve<IDiagnosticLogProvider>().GetLogs().ToArray();
        File.Delete(recent);
        File.Delete(old);

        Assert.Contains(recent, logs);
        Assert.DoesNotContain(old, logs);
        // The second traced argument is expected to be the fault's problem text.
        Assert.Contains(_trace.Faults, args => (string)args[1] == "no logs");
    }

    [Fact]
    public void WriteDiagnosticZip_SkipsUnreadableFiles()
    {
        var log = UnhandledLog(0);
        var location = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");

        // A path that cannot be read is skipped without a fault, so the archive holds only the
        // readable log.
        var fault = Resolve<IDiagnosticZipWriter>().WriteDiagnosticZip(location, new[] { log, log + ".missing" });

        Assert.False(fault.HasValue);
        using (var archive = ZipFile.OpenRead(location))
            Assert.Equal(new[] { Path.GetFileName(log) }, archive.Entries.Select(e => e.Name));
        File.Delete(location);
        File.Delete(log);
    }

    [Fact]
    public void WriteDiagnosticReport_BlankPathAndNoData_GivesBothFaults()
    {
        // A blank path and null data each give a fault, returned together as one AggregateFault.
        var fault = Resolve<IDiagnosticReportWriter>().WriteDiagnosticReport(" ", null);

        Assert.Equal(2, Assert.IsType<AggregateFault>(fault.Value).Faults.Count);
    }

    [Fact]
    public void CheckResiliencyKeys_ReportsEachStatus()
    {
        // Unlike the report test's exact name with "1", a lowercase name with data "0" is written
        // to the policy key.
        WithResiliencyKeys("obrabex.sdx.office.outlook", "0", () =>
        {
            var checker = Resolve<IResiliencyKeysChecker>();
            // For Outlook 16, one of its two keys is ConfiguredAsExpected and the other
            // Misconfigured. Outlook 15's keys were never written, so both come back Missing.
            var statuses = checker.CheckResiliencyKeys(RegView.Registry64, OfficeVersion.FromOutlookVersion(_host.Outlook).Value)
                .Concat(checker.CheckResiliencyKeys(RegView.Registry64, OfficeVersion.FromOutlookVersion(new Version(15, 0)).Value))
                .Select(r => r.GetRegKeyStatus().Value.Name);

            Assert.Equal(new[] { "ConfiguredAsExpected", "Misconfigured", "Missing", "Missing" }, statuses);
        });
    }
}
