/*
 * Seeds a file-backed HKLM registry with a default server and a "corp" domain, then builds the
 * container with diagnostics, registrar and machine-environment registrations. The tests check how
 * server settings are picked by domain, how cache storage writes, protects, lists and deletes
 * items, how user and machine retry settings combine, and how the network monitor drops an adapter
 * that has gone. Each test gets its own instance, so the constructor reseeds the registry and
 * `Dispose` removes that instance's cache folder. The registrar's machine snapshot is taken once
 * in the constructor, so a test that rewrites HKLM has to ask for a refresh.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using Autofac;
using Microsoft.Win32;
using Obrabex.Common.Crypto;
using Obrabex.Libraries.Diagnostics.Extensions.DependencyInjection;
using Obrabex.Libraries.MachineEnvironments.Cache;
using Obrabex.Libraries.MachineEnvironments.Extensions.DependencyInjection;
using Obrabex.Libraries.MachineEnvironments.Settings;
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Libraries.Registrar.Extensions.DependencyInjection;
using Obrabex.Sdx.ClientServer.CSLib;
using Xunit;

namespace Obrabex.Libraries.MachineEnvironments.Tests
{
    /// <summary>
    /// Payload of the cache items; the tests compare only `Value` after a write and read.
    /// </summary>
    public class Entry
    {
        public string Value { get; set; }
    }

    // Mono's registry is files: HKLM goes to a temp store (MONO_REGISTRY_PATH, read on first use, cleared per run).
    public sealed class MachineEnvironmentsTests : IDisposable
    {
        /// <summary>
        /// Under HKLM, the key the constructor seeds and the settings test later writes machine
        /// values into.
        /// </summary>
        private const string Switch = @"Software\Wow6432Node\Obrabex\Switch";
        private static readonly string MachineStore = Path.Combine(Path.GetTempPath(), "obrabex-machineenv-tests");
        /// <summary>
        /// A new name for each test instance, so cache folders never collide and `Dispose` can
        /// delete exactly this test's folder.
        /// </summary>
        private readonly string _host = "host-" + Guid.NewGuid().ToString("N");
        private readonly IContainer _container;

        /// <summary>
        /// Runs once, before any instance and so before the first registry access. The variable has
        /// to be set in time to be picked up, and the store is wiped only once for the whole run.
        /// </summary>
        static MachineEnvironmentsTests()
        {
            if (Directory.Exists(MachineStore)) Directory.Delete(MachineStore, true);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", MachineStore);
        }

        public MachineEnvironmentsTests()
        {
            // Passing false means a missing subtree is not an error, which is the case on the
            // first test of a run.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node", false);
            using (var key = Registry.LocalMachine.CreateSubKey(Switch))
            {
                key.SetValue("server", "default.example");
                // Points the current user's domain at the alias "corp". This is the path
                // `ServerEnvironment` follows to reach corp.example.
                key.CreateSubKey(@"Domains\" + Environment.UserDomainName).SetValue("alias", "corp");
                var corp = key.CreateSubKey(@"Domains\corp");
                // The host keeps its "|alt" suffix. `EsiHost` returns the whole string, while
                // `ServerName` is expected to be only "corp.example".
                corp.SetValue("server", "corp.example|alt");
                corp.SetValue("eafolderurl", "http://ea.example");
                // Stored as a DWord 0, which the first test reads as `EaDisplayMode.Off`. A domain
                // without this value gets On.
                corp.SetValue("eafolderdisplaymode", 0, RegistryValueKind.DWord);
            }

            var builder = new ContainerBuilder();
            builder.AddDiagnostics().AddRegistrar().AddMachineEnvironments();
            _container = builder.Build();
            // Mono shares one handle per key path: the registrar's first HKLM read would close the key
            // EsiServerConfiguration holds open, so take the registrar's machine snapshot first.
            _container.Resolve<IEsiRegistry>().LocalMachineSwitch();
        }

        public void Dispose()
        {
            _container.Dispose();
            var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "obrabex", "6", _host);
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        /// <summary>
        /// Resolved anew on each use. The cache tests set `EsiHost` through it and expect the
        /// storage to see the change, so they rely on the container handing back one shared
        /// instance.
        /// </summary>
        private IEsiServerConfiguration Configuration => _container.Resolve<IEsiServerConfiguration>();

        [Fact]
        public void ServerEnvironment_TakesTheUsersDomainThroughItsAlias()
        {
            var environment = _container.Resolve<IServerEnvironment>();

            // Built from "corp.example|alt": the part before the bar is kept.
            Assert.Equal("corp.example", environment.ServerName);
            Assert.Equal("http://ea.example", environment.EaFolderUrl);
            Assert.Equal((int)EaDisplayMode.Off, environment.EaDisplayMode);
        }

        [Fact]
        public void ServerConfiguration_FallsBackToDefaultAndFillsTheGivenConfiguration()
        {
            var configuration = Configuration;
            Assert.Equal((int)EaDisplayMode.On, configuration.Load("unknown").EaDisplayMode);
            Assert.Equal("default.example", configuration.EsiHost);
            // "CORP" finds the key written as "corp", so domain lookup ignores case.
            Assert.Equal("corp.example|alt", configuration.Load("CORP").EsiHost);
            // An empty domain name falls back to the default server, just as an unknown one does.
            Assert.Equal("default.example", configuration.Load("").EsiHost);
            Assert.True(configuration.DomainKeyExists("CORP"));
            Assert.False(configuration.DomainKeyExists("other"));
            Assert.True(configuration.RequiresUsername);

            var other = new EsiServerConfiguration(null, null, null, false, null, null, 0, false);
            // `LoadDefault` fills in the object it is given and returns that same object, not a
            // new one.
            Assert.Same(other, configuration.LoadDefault(other));
            Assert.Equal("default.example", other.EsiHost);
        }

        [Fact]
        public void ServerConfiguration_LoadKeepsTheGlobalCatalogRule()
        {
            // Replaces the seeded tree with one that has no server values at all, only the
            // GlobalCatalog feature flag and a domain SPN host.
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node", false);
            using (var key = Registry.LocalMachine.CreateSubKey(Switch))
            {
                key.CreateSubKey("Features").SetValue("GlobalCatalog", "1");
                key.CreateSubKey(@"Domains\corp").SetValue("SpnHost", "spn.example");
            }

            // Without this, the registrar would keep the snapshot taken in the constructor and
            // would never see the GlobalCatalog flag.
            _container.Resolve<IEsiRegistry>().RefreshLocalMachineSettings();
            var configuration = Configuration;
            configuration.Load("corp");

            Assert.True(configuration.GcContactRequired);
            // With the global-catalog rule on, the host is taken from the current auth server
            // profile rather than from the registry.
            Assert.Equal(AuthServerProfile.Current.AuthenticationServer, configuration.EsiHost);
        }

        [Theory]
        [InlineData("user@corp.example", "corp.example")]
        [InlineData(@"CORP\user", "CORP")]
        [InlineData(@"\user", null)]
        [InlineData("user", null)]
        public void GetDomain_ReadsUpnAndDownLevelNames(string user, string domain)
        {
            Assert.Equal(domain, Configuration.GetDomain(user));
        }

        [Fact]
        public void TaskCache_WritesUserProtectedItemsAndListsThemOldestFirst()
        {
            // The "|alt" suffix must be dropped when the folder path is built: the check below
            // expects a folder named after `_host` alone.
            Configuration.EsiHost = _host + "|alt";
            var storage = _container.ResolveNamed<ICacheStorage>("Tasks");

            Assert.True(storage.Write(new CacheItem<Entry>("u@corp", storage.TargetFolder + "/1.task", new Entry { Value = "first" })));
            // Gives the two files different write times, which the oldest-first listing depends
            // on.
            System.Threading.Thread.Sleep(20);
            Assert.True(storage.Write(new CacheItem<Entry>("u@corp", storage.TargetFolder + "/2.task", new Entry { Value = "second" })));

            // A cache item that names only the folder makes `ListFiles` read every entry in it,
            // ordered by age.
            Assert.Equal(new[] { "first", "second" }, storage.ListFiles(new CacheItem<Entry>("u@corp", storage.TargetFolder)).Select(e => e.Value));
            // The storage creates the per-host, per-user LftTasks folder under local application
            // data.
            Assert.True(Directory.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "obrabex", "6", _host, "u@corp", "LftTasks")));
        }

        /// <summary>
        /// Only `ScopeNone` leaves the value readable in the file. The user and machine scopes must
        /// not store it as plain text.
        /// </summary>
        [Theory]
        [InlineData(SecretProtection.ScopeNone, true)]
        [InlineData(SecretProtection.ScopeUser, false)]
        [InlineData(SecretProtection.LocalMachine, false)]
        public void Cache_RoundTripsEachProtectionAndDeletes(SecretProtection protection, bool plain)
        {
            Configuration.EsiHost = _host;
            var storage = _container.ResolveNamed<ICacheStorage>("Policy");
            var item = new CacheItem<Entry>("u@corp", "policy", new Entry { Value = "secret-value" });

            Assert.True(storage.Write(item, protection));
            // Asks the client configuration for the path the storage wrote to, so the raw file can
            // be checked.
            var path = _container.Resolve<IClientConfiguration>().StoredFilePath(_host, "u@corp", "policy");
            Assert.Equal(plain, File.ReadAllText(path).Contains("secret-value"));
            Assert.Equal("secret-value", storage.Read(item, protection).Value);

            Assert.True(storage.Delete(item));
            Assert.False(File.Exists(path));
            // After the delete, `Read` still returns an item rather than throwing; only its
            // `Value` is null.
            Assert.Null(storage.Read(item, protection).Value);
        }

        [Fact]
        public void Cache_ReadWithAnotherProtectionGivesAnEmptyItem()
        {
            Configuration.EsiHost = _host;
            var storage = _container.ResolveNamed<ICacheStorage>("Keys");
            var item = new CacheItem<Entry>("u@corp", "keycache", new Entry { Value = "k" });

            // The test expects a `CurrentUser` write to be readable as `MachineKey` but not as
            // `LocalMachine`. A mismatched read gives an empty item, not an exception.
            Assert.True(storage.Write(item, SecretProtection.CurrentUser));
            Assert.Null(storage.Read(item, SecretProtection.LocalMachine).Value);
            Assert.Equal("k", storage.Read(item, SecretProtection.MachineKey).Value);
        }

        [Fact]
        public void ServiceConnectionFactory_TargetsTheConfiguredServer()
        {
            Configuration.EsiHost = "esi.example";
            // Cast to the concrete type to reach `Server` and `UserName`.
            var connection = (ServiceConnection)_container.Resolve<IServiceConnectionFactory>().CreateServiceConnection("user@corp", Secret.FromString("pw"));

            Assert.Equal("esi.example", connection.Server);
            Assert.Equal("user@corp", connection.UserName);
        }

        [Fact]
        public void UserSettings_MachineWinsOverUserAndLimitsAreClamped()
        {
            using var hkcu = new HkcuLock();
            var settings = _container.Resolve<IClientConfiguration>().UserSettings();
            try
            {
                // Writes the user value that `settings` then reads back. The `finally` block
                // removes it so later tests start without it.
                UserSettings.RetryAttempts = 7;
                Assert.Equal(7, settings.RetryAttempts);
                Assert.NotNull(settings.GetRetryInterval(7));
                // An interval exists for each attempt up to the retry count: 7 has one, 8 does
                // not.
                Assert.Null(settings.GetRetryInterval(8));

                using (var key = Registry.LocalMachine.CreateSubKey(Switch))
                {
                    // The machine value of 99 beats the user's 7 and is capped at 50.
                    key.SetValue("RetryAttempts", 99, RegistryValueKind.DWord);
                    // Zero uploads is raised to the minimum of 1.
                    key.SetValue("MaxUploads", 0, RegistryValueKind.DWord);
                    key.SetValue("WSFedMode", 0, RegistryValueKind.DWord);
                }

                Assert.Equal(50, settings.RetryAttempts);
                Assert.Equal(1, settings.MaxUploads);
                Assert.False(settings.AutoWsfed);
            }
            finally
            {
                // Removes the user value written above. The `?.` handles a missing key, and false
                // skips the error for a missing value.
                Registry.CurrentUser.OpenSubKey(@"Software\Obrabex\Switch", true)?.DeleteValue("RetryAttempts", false);
            }
        }

        [Fact]
        public void NetworkMonitor_ReportsACachedAdapterThatIsGone()
        {
            // The system never reports this adapter, so once it is in the cache it looks like one
            // that has been removed.
            var gone = new FakeInterface();
            NetworkInterfaceMonitor.Interfaces[gone.Id] = gone;
            NetworkInterfaceEventArgs raised = null;
            // The event is static and may also fire for real adapters, so only this one is
            // recorded.
            EventHandler<NetworkInterfaceEventArgs> handler = (s, e) => { if (e.Interface == gone) raised = e; };
            NetworkInterfaceMonitor.InterfaceStatusChanged += handler;
            try
            {
                // Calls the private address-change handler directly, as if the system had raised
                // the event.
                typeof(NetworkInterfaceMonitor).GetMethod("SystemNetworkChange_NetworkAddressChanged", BindingFlags.NonPublic | BindingFlags.Static)
                                               .Invoke(null, new object[] { null, EventArgs.Empty });
            }
            finally
            {
                // The event is static and outlives the test, so the handler is removed even if the
                // call throws.
                NetworkInterfaceMonitor.InterfaceStatusChanged -= handler;
            }

            Assert.Equal(NetworkChangeType.Removed, raised?.Type);
            Assert.False(NetworkInterfaceMonitor.Interfaces.ContainsKey(gone.Id));
        }

        /// <summary>
        /// Overrides only `Id`, which gets a new GUID for each instance, enough for the monitor's
        /// cache key.
        /// </summary>
        private sealed class FakeInterface : NetworkInterface
        {
            public override string Id { get; } = Guid.NewGuid().ToString();
        }
    }
}
