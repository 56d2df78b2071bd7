/*
 * Checks the registrar's registry-backed settings against a file-based registry. It covers machine
 * settings seeded under the Wow6432Node path, current-user settings written and read back, and
 * cached machine settings refreshed with an event published through MediatR. It also covers
 * reports of expected and unexpected values and the Office theme mapping. Most tests resolve
 * IEsiRegistry from a fresh Autofac container via AddRegistrar, but the refresh test keeps one
 * container so its cache is shared. The constructor clears machine state and snapshots the touched
 * current-user keys, and Dispose replays those snapshots.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using MediatR;
using Microsoft.Win32;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Libraries.Registrar.Extensions.DependencyInjection;
using Obrabex.Libraries.Registrar.Models;
using Obrabex.Libraries.Registrar.ThemeKeys;
using Xunit;

namespace Obrabex.Libraries.Registrar.Tests
{
    // Mono's registry is files: HKLM goes to a temp store (MONO_REGISTRY_PATH, read on first use, cleared per run);
    // the HKCU keys touched are restored on Dispose.
    public sealed class RegistrarTests : IDisposable
    {
        private const string MachineSwitch = @"Software\Wow6432Node\Obrabex\Switch";
        private const string UserSwitch = @"Software\Obrabex\Switch";
        private const string OfficeCommon = @"Software\Microsoft\Office\16.0\Common";
        private static readonly string MachineStore = Path.Combine(Path.GetTempPath(), "obrabex-registrar-tests");

        private readonly HkcuLock _hkcu = new HkcuLock();
        private readonly List<Action> _restore = new List<Action>();

        static RegistrarTests()
        {
            // This runs before any instance constructor, so the variable is in place before this
            // class first touches Registry.
            if (Directory.Exists(MachineStore)) Directory.Delete(MachineStore, true);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", MachineStore);
        }

        public RegistrarTests()
        {
            // Requires a 64-bit process. Every test then starts with no machine values under
            // Wow6432Node, and a missing key is not an error.
            Assert.Equal(8, IntPtr.Size);
            Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node", false);
            // Snapshots are taken before any test writes, so Dispose can return both keys to their
            // prior state.
            Preserve(UserSwitch);
            Preserve(OfficeCommon);
        }

        public void Dispose()
        {
            // Restores run in the order Preserve registered them, and only then is the
            // current-user lock disposed.
            _restore.ForEach(restore => restore());
            _hkcu.Dispose();
        }

        [Fact]
        public void LocalMachineSwitch_ReadsTypedValuesDefaultsDomainsAndFeatures()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(MachineSwitch))
            {
                key.SetValue("Server", "esi.example");
                key.SetValue("RetryAttempts", 7, RegistryValueKind.DWord);
                // A non-numeric string for an integer setting is expected to fall back to its
                // default of 5. Likewise, the absent RetryInterval yields 180 and the absent
                // LogLevel yields null.
                key.SetValue("ProgressDialogDelay", "soon");
                key.SetValue("LoggingListeners", new[] { "$TextLogger" }, RegistryValueKind.MultiString);
                // A Domains subkey with its own Server value is what makes DomainKeys report
                // ServerKeyExists.
                key.CreateSubKey(@"Domains\corp").SetValue("Server", "gc.example");
                var features = key.CreateSubKey("Features");
                // Feature values are strings. The test expects "1" and "yes" to enable and "01" to
                // disable, and a missing GlobalCatalog value to give no value at all.
                features.SetValue("SentPackages", "1");
                features.SetValue("Analytics", "01");
                features.SetValue("Protect", "yes");
            }

            var settings = Resolve().LocalMachineSwitch();

            Assert.Equal("esi.example", settings.Server);
            Assert.True(settings.ServerKeyExists);
            Assert.Equal(7, settings.RetryAttempts);
            Assert.Equal(180, settings.RetryInterval);
            Assert.Equal(5, settings.ProgressDialogDelay);
            Assert.Equal(new[] { "$TextLogger" }, settings.LoggingListeners);
            Assert.Null(settings.LogLevel);
            Assert.True(settings.DomainKeys.ServerKeyExists);
            Assert.Equal(true, AsNullable(settings.FeatureToggle.SentPackageIsEnabled));
            Assert.Equal(false, AsNullable(settings.FeatureToggle.AnalyticsIsEnabled));
            Assert.Equal(true, AsNullable(settings.FeatureToggle.ProtectIsEnabled));
            Assert.Null(AsNullable(settings.FeatureToggle.GlobalCatalogIsEnabled));
        }

        [Fact]
        public void CurrentUserSwitch_WrittenValuesAreReadByTheNextCall()
        {
            var registry = Resolve();

            // Each write goes through a new CurrentUserSwitch() object, so the final read shows
            // the values reached the registry rather than staying in the writer.
            registry.CurrentUserSwitch().WriteDeviceCookie("cookie-1");
            registry.CurrentUserSwitch().WriteGlobalCatalog("gc.example");
            registry.CurrentUserSwitch().WriteIdpResult("idp.example");
            registry.CurrentUserSwitch().WriteLogLevel(3);

            var settings = registry.CurrentUserSwitch();
            Assert.Equal("cookie-1", settings.DeviceCookie);
            Assert.Equal("gc.example", settings.GcResult);
            Assert.Equal("idp.example", settings.IdpResult);
            Assert.Equal(3, settings.LogLevel);
        }

        [Fact]
        public void RefreshLocalMachineSettings_RereadsForEveryRegistryAndPublishesTheEvent()
        {
            var handler = new RefreshedHandler();
            var builder = new ContainerBuilder().AddRegistrar();
            builder.RegisterInstance(handler).As<INotificationHandler<RegistryRefreshedEvent>>();
            using (var container = builder.Build())
            {
                // Resolved before the key exists, so it reports the defaults: no server, the two
                // default listeners and 600 seconds.
                var first = container.Resolve<IEsiRegistry>();
                Assert.False(first.LocalMachineSwitch().ServerKeyExists);
                Assert.Equal(new[] { "$TextLogger", "$AnalyticsApiLogger" }, first.LocalMachineSwitch().LoggingListeners);
                Assert.Equal(600, first.LocalMachineSwitch().PolicyCheckInSeconds);

                using (var key = Registry.LocalMachine.CreateSubKey(MachineSwitch))
                {
                    key.SetValue("Server", "esi.example");
                    key.SetValue("PolicyCheckInSeconds", 60, RegistryValueKind.DWord);
                }
                // Machine settings are cached: writing the key changes nothing, and no event is
                // published, until a refresh.
                Assert.False(first.LocalMachineSwitch().ServerKeyExists);
                Assert.Empty(handler.Events);

                // Refreshing through a second resolution still updates first, which shows the
                // cached settings are shared within the container. Exactly one
                // RegistryRefreshedEvent reaches the handler.
                container.Resolve<IEsiRegistry>().RefreshLocalMachineSettings();

                Assert.True(first.LocalMachineSwitch().ServerKeyExists);
                Assert.Equal(60, first.LocalMachineSwitch().PolicyCheckInSeconds);
                Assert.Single(handler.Events);
                Assert.NotNull(container.Resolve<IProductRequirements>());
                Assert.NotNull(container.Resolve<IOutlookRegistry>());
            }
        }

        [Fact]
        public void ExpectedAndUnexpectedKeys_ReportEachHive()
        {
            using (var key = Registry.LocalMachine.CreateSubKey(MachineSwitch))
            {
                key.SetValue("Server", "esi.example");
                key.SetValue("Leftover", "x");
                // Stored in upper case but reported under the expected name LftStorage, so it
                // counts as expected rather than unexpected.
                key.SetValue("LFTSTORAGE", "blob");
            }
            using (var key = Registry.CurrentUser.CreateSubKey(UserSwitch))
            {
                key.SetValue("DeviceCookie", "cookie-1");
                key.SetValue("Stray", "y");
            }
            var registry = Resolve();

            // Every expected name is listed even when absent, with a null value, and its location
            // is the full hive path.
            var machineExpected = registry.LocalMachineSwitch().ExpectedKeys().ToDictionary(k => k.Name);
            Assert.Equal("esi.example", machineExpected["Server"].Value);
            Assert.Equal(@"HKEY_LOCAL_MACHINE\" + MachineSwitch, machineExpected["Server"].Location);
            Assert.Null(machineExpected["RetryAttempts"].Value);
            Assert.Equal("blob", machineExpected["LftStorage"].Value);
            // Only Leftover is unexpected on the machine side, since the test owns that whole
            // tree.
            Assert.Equal(new[] { "Leftover" }, registry.LocalMachineSwitch().UnexpectedKeys().Select(k => k.Name));

            var userExpected = registry.CurrentUserSwitch().ExpectedKeys().Single(k => k.Name == "DeviceCookie");
            Assert.Equal("cookie-1", userExpected.Value);
            Assert.Equal(@"HKEY_CURRENT_USER\" + UserSwitch, userExpected.Location);
            // The user key may hold values from the real profile, so only containment is checked
            // here.
            Assert.Contains("Stray", registry.CurrentUserSwitch().UnexpectedKeys().Select(k => k.Name));
            Assert.DoesNotContain("DeviceCookie", registry.CurrentUserSwitch().UnexpectedKeys().Select(k => k.Name));
        }

        [Theory]
        [InlineData(4, OutlookTheme.Dark)]
        [InlineData(0, OutlookTheme.Colorful)]
        [InlineData(null, OutlookTheme.Colorful)]
        public void OutlookThemeRegistry_MapsTheOfficeUiTheme(int? uiTheme, OutlookTheme expected)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(OfficeCommon))
            {
                // The null case deletes the value. A missing value maps to Colorful like 0, while
                // 4 maps to Dark.
                if (uiTheme.HasValue) key.SetValue("UI Theme", uiTheme.Value, RegistryValueKind.DWord);
                else key.DeleteValue("UI Theme", false);
            }

            // OfficeSettings is built directly, with no container.
            Assert.Equal(expected, new OfficeSettings().OutlookThemeRegistry());
        }

        /// <summary>
        /// Builds a new container per call, so nothing cached survives between calls; the refresh
        /// test builds its own container for that reason.
        /// </summary>
        private static IEsiRegistry Resolve() => new ContainerBuilder().AddRegistrar().Build().Resolve<IEsiRegistry>();

        /// <summary>
        /// Turns Maybe&lt;bool&gt; into bool? so an absent value can be asserted as null.
        /// </summary>
        private static bool? AsNullable(Maybe<bool> value) => value.HasValue ? value.Value : (bool?)null;

        // Keeps the key's values as they were, and removes the topmost key the test created.
        private void Preserve(string path)
        {
            var parts = path.Split('\\');
            // Walks the path's prefixes from the top. For Software\Obrabex\Switch with Software
            // present but Obrabex missing, the first missing prefix is Software\Obrabex; its whole
            // tree is deleted on restore, with nothing else to keep.
            for (var i = 1; i <= parts.Length; i++)
            {
                var created = string.Join(@"\", parts, 0, i);
                using (var key = Registry.CurrentUser.OpenSubKey(created))
                {
                    if (key != null) continue;
                }
                _restore.Add(() => Registry.CurrentUser.DeleteSubKeyTree(created, false));
                return;
            }

            // Every prefix exists, so the values and their kinds are captured now.
            using (var key = Registry.CurrentUser.OpenSubKey(path))
            {

                var values = key.GetValueNames().ToDictionary(n => n, n => Tuple.Create(key.GetValue(n), key.GetValueKind(n)));
                _restore.Add(() =>
                {
                    using (var writable = Registry.CurrentUser.CreateSubKey(path))
                    {
                        // On restore, values the test added are deleted first, then each captured
                        // value is written back with its original kind.
                        foreach (var name in writable.GetValueNames().Where(n => !values.ContainsKey(n))) writable.DeleteValue(name);
                        foreach (var value in values) writable.SetValue(value.Key, value.Value.Item1, value.Value.Item2);
                    }
                });
            }
        }

        private sealed class RefreshedHandler : INotificationHandler<RegistryRefreshedEvent>
        {
            public List<RegistryRefreshedEvent> Events { get; } = new List<RegistryRefreshedEvent>();

            /// <summary>
            /// Records the notification and completes synchronously, so Events is filled by the
            /// time the refresh call returns.
            /// </summary>
            public Task Handle(RegistryRefreshedEvent notification, CancellationToken cancellationToken)
            {
                Events.Add(notification);
                return Task.CompletedTask;
            }
        }
    }
}
