/*
 * Tests build the configuration module in an Autofac container and check which store each setting
 * takes its value from: session policy, HKCU, HKLM or default. Session stands in for session state
 * and the settings policy, holding name/value parameters and an optional failure. Registry values
 * are written under the Switch keys before Build. Two recorders capture traces: _core gets faults,
 * whose first argument is a code, and _config gets group lines through Factory. The constructor
 * clears the machine tree and Dispose removes the user values each test wrote.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autofac;
using Microsoft.Win32;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Configuration.Logging;
using Obrabex.Libraries.Configuration.PolicySettings;
using Obrabex.Libraries.Core.Logging;
using Obrabex.Libraries.Diagnostics.Logging;
using Obrabex.Libraries.Registrar.Extensions.DependencyInjection;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Xunit;

namespace Obrabex.Libraries.Configuration.Tests
{
    // Mono's registry is files: HKLM goes to a temp store (MONO_REGISTRY_PATH); HKCU values set here are removed on Dispose.
    public sealed class ConfigurationTests : IDisposable
    {
        /// <summary>
        /// The constructor deletes the whole Wow6432Node tree, so every test starts with no machine
        /// values.
        /// </summary>
        private const string MachineSwitch = @"Software\Wow6432Node\Obrabex\Switch";
        private const string UserSwitch = @"Software\Obrabex\Switch";
        private static readonly string MachineStore = Path.Combine(Path.GetTempPath(), "obrabex-configuration-tests");

        /// <summary>
        /// Held for the life of each test instance and released in Dispose after the user values
        /// are removed.
        /// </summary>
        private readonly HkcuLock _hkcu = new HkcuLock();
        private readonly List<string> _userValues = new List<string>();
        private readonly Session _session = new Session();
        private readonly Recorder<CoreEventIds> _core = new Recorder<CoreEventIds>();
        private readonly Recorder<ConfigurationEventIds> _config = new Recorder<ConfigurationEventIds>();

        /// <summary>
        /// Runs before any registry access in this class: it clears the old store and points
        /// MONO_REGISTRY_PATH at it.
        /// </summary>
        static ConfigurationTests()
        {
            if (Directory.Exists(MachineStore)) Directory.Delete(MachineStore, true);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", MachineStore);
        }

        public ConfigurationTests() => Registry.LocalMachine.DeleteSubKeyTree(@"Software\Wow6432Node", false);

        public void Dispose()
        {
            // key? covers the case where the user key was never created.
            using (var key = Registry.CurrentUser.OpenSubKey(UserSwitch, true))
                _userValues.ForEach(name => key?.DeleteValue(name, false));
            _hkcu.Dispose();
        }

        [Fact]
        public void SettingsGroup_TakesFirstStoreInOrderElseDefault_AndTracesOneLine()
        {
            // 4294967297 is 2^32 + 1 and ends up as uint 1; policy wins over every registry store.
            _session.Set("LargeFileMaxKB", "4294967297");
            // The user value 5 is taken over the machine value 7, so HKCU is read before HKLM for
            // this group.
            User("LargeFileMinKB", 5);
            Machine("LargeFileMinKB", 7);
            Machine("LargeFileMode", 3);
            // A registry 2 reads as false for a bool setting, as the assert below shows.
            Machine("LargeFileBar", 2);

            var lft = Build().Resolve<ILftSettings>();

            Assert.Equal(new ConfigurationSetting<uint>(ConfigurationSource.Policy, "LargeFileMaxKB", 1), lft.LargeFileMaxKB);
            Assert.Equal(new ConfigurationSetting<uint>(ConfigurationSource.RegistryCurrentUser, "LargeFileMinKB", 5), lft.LargeFileMinKB);
            Assert.Equal(new ConfigurationSetting<int>(ConfigurationSource.RegistryLocalMachine, "LargeFileMode", 3), lft.LargeFileMode);
            Assert.Equal(new ConfigurationSetting<bool>(ConfigurationSource.RegistryLocalMachine, "LargeFileBar", false), lft.LargeFileBar);
            // LargeFileAttach is set nowhere, so it takes its default true with source Default.
            Assert.Equal(new ConfigurationSetting<bool>(ConfigurationSource.Default, "LargeFileAttach", true), lft.LargeFileAttach);
            // Resolving the group traces exactly one line: the group name, then text holding
            // entries such as "LargeFileMinKB=5 (RegistryCurrentUser)".
            var line = Assert.Single(_config.Events);
            Assert.Equal(ConfigurationEventIds.TraceConfigurationGroup, line.Code);
            Assert.Equal("LftSettings", line.Args[0]);
            Assert.Contains("LargeFileMinKB=5 (RegistryCurrentUser)", (string)line.Args[1]);
        }

        [Theory]
        [InlineData(true, true, false, "9 (Policy)", null)]
        [InlineData(false, true, false, "4 (RegistryCurrentUser)", null)]
        [InlineData(true, false, false, "4 (RegistryCurrentUser)", null)]
        [InlineData(true, true, true, "4 (RegistryCurrentUser)", "E0300001")]
        public void PolicyStore_ReadsOnlyConnectedAndSignedIn_AndAFaultMovesOn(bool connected, bool signedIn, bool throws, string expected, string fault)
        {
            _session.IsConnected = connected;
            _session.IsSignedIn = signedIn;
            _session.Failure = throws ? new InvalidOperationException("policy gone") : null;
            _session.Set("LargeFileMode", "9");
            User("LargeFileMode", 4);

            var setting = Build().Resolve<IConfigurationSettingFactory>().GetInt("LargeFileMode", 0, o => o.UseCurrentUserRegistry());

            Assert.Equal("LargeFileMode=" + expected, setting.ToString());
            // FirstOrDefault yields null for rows where no fault is traced.
            Assert.Equal(fault, _core.Events.Select(e => (string)e.Args[0]).FirstOrDefault());
        }

        [Fact]
        public void PolicyBool_IsTrueOnlyForOne_AndDlpFlagIsNotTraced()
        {
            // "1" reads as true and "2" reads as false; resolving the DLP group adds nothing to
            // _config.
            _session.Set("DisableDLPAfterThirdParty", "1");
            _session.Set("UseNewOutlookWarningEnabled", "2");
            var container = Build();

            Assert.Equal(new ConfigurationSetting<bool>(ConfigurationSource.Policy, "DisableDLPAfterThirdParty", true), container.Resolve<IDlpSettings>().DisableDlpAfterThirdParty);
            Assert.Empty(_config.Events);
            Assert.False(container.Resolve<IOutlookSettings>().UseNewOutlookWarningEnabled);
            // Twelve configuration groups are registered by the module.
            Assert.Equal(12, container.Resolve<IEnumerable<IConfigurationGroup>>().Count());
        }

        [Theory]
        [InlineData("OpinionBodyLength", "E0300002")]
        [InlineData("LargeFileMaxKB", "E0300004")]
        public void RegistryStore_UnknownOrUnreadableSettingIsTracedAndDefaulted(string name, string fault)
        {
            // "4294967295" is stored as a string and exceeds int.MaxValue, so reading
            // LargeFileMaxKB as int traces E0300004; OpinionBodyLength has no value and traces
            // E0300002.
            User("LargeFileMaxKB", "4294967295");

            var setting = Build().Resolve<IConfigurationSettingFactory>().GetInt(name, 6, o => o.UseCurrentUserRegistry().WithValueAdapter(v => v + 1));

            // The default 6 passes through the value adapter as well, so it becomes 7 with source
            // Default.
            Assert.Equal(new ConfigurationSetting<int>(ConfigurationSource.Default, name, 7), setting);
            Assert.Equal(fault, _core.Events.Select(e => (string)e.Args[0]).First());
        }

        [Fact]
        public void LocalMachineFeatureSwitch_ReadsFeaturesKey()
        {
            // The value sits under Switch\Features and is named "Features.Protect"; "0" reads as
            // false.
            Machine("Protect", "0", @"\Features");

            var protect = Build().Resolve<IProtectSettings>().ProtectIsEnabled;

            Assert.Equal(new ConfigurationSetting<bool>(ConfigurationSource.RegistryLocalMachine, "Features.Protect", false), protect);
        }

        private IContainer Build()
        {
            var builder = new ContainerBuilder();
            builder.AddRegistrar();
            // The test doubles are registered after the module, so Autofac resolves them in place
            // of any earlier registrations for the same services.
            new Bootstrapper().Register(builder);
            // One Session instance serves both the status and the policy interface, so each test's
            // changes reach both.
            builder.RegisterInstance(_session).As<IRequireSessionStatus>().As<IRequireSettingsPolicy>();
            builder.RegisterInstance(_core).As<ITraceSource<CoreEventIds>>();
            builder.RegisterInstance(new Factory(_config)).As<ITraceFactory>();
            return builder.Build();
        }

        /// <summary>
        /// Records the name so Dispose can delete it; machine values need no record because the
        /// constructor clears them.
        /// </summary>
        private void User(string name, object value)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(UserSwitch)) key.SetValue(name, value);
            _userValues.Add(name);
        }

        private static void Machine(string name, object value, string subKey = "")
        {
            using (var key = Registry.LocalMachine.CreateSubKey(MachineSwitch + subKey)) key.SetValue(name, value);
        }

        private sealed class Session : IRequireSessionStatus, IRequireSettingsPolicy
        {
            private readonly SettingsPolicy _policy = new SettingsPolicy();
            public bool IsConnected { get; set; } = true;
            public bool IsConnecting => false;
            public bool IsSignedIn { get; set; } = true;
            public bool IsSuspendMode => false;
            public Exception Failure { get; set; }
            /// <summary>
            /// Throws the set failure instead of returning the policy, letting tests simulate an
            /// unreachable policy.
            /// </summary>
            public SettingsPolicy ProvideSettingsPolicy() => Failure == null ? _policy : throw Failure;
            /// <summary>
            /// Appends a parameter; setting a name twice adds a second entry rather than replacing
            /// the first.
            /// </summary>
            public void Set(string name, string value) => _policy.Parameters.Add(new NameValue { Name = name, Value = value });
        }

        private sealed class Factory : ITraceFactory
        {
            private readonly object _source;
            public Factory(object source) => _source = source;
            /// <summary>
            /// Every Create call returns the same recorder, cast to the requested trace source
            /// type.
            /// </summary>
            public ITraceSource<T> Create<T>(string name) where T : struct => (ITraceSource<T>)_source;
            public ITraceSource<T> CreateAnalytics<T>(string name, SourceLevels levels) where T : struct => (ITraceSource<T>)_source;
        }

        private sealed class Recorder<T> : ITraceSource<T> where T : struct
        {
            public readonly List<(T Code, object[] Args)> Events = new List<(T, object[])>();
            public string Name => "test";
            public IDisposable BeginScope<TState>(TState state) => null;
            public bool IsEnabled(TraceEventType logLevel) => true;
            public void Log<TState>(TraceEventType logLevel, int eventId, TState state, Exception exception, Func<TState, Exception, string> formatter) { }
            public bool IsEnabled(T code) => true;
            /// <summary>
            /// The argument delegate is invoked at once, so its values are captured as they are
            /// when traced.
            /// </summary>
            public void Trace(T code, Func<object[]> arguments) => Events.Add((code, arguments()));
            public void Trace(T code, params object[] arguments) => Events.Add((code, arguments));
            /// <summary>
            /// The event type override is dropped and the event is recorded like the plain
            /// overload.
            /// </summary>
            public void Trace(TraceEventType etOverride, T code, Func<object[]> arguments) => Trace(code, arguments);
            public void Trace(TraceEventType etOverride, T code, params object[] arguments) => Trace(code, arguments);
        }
    }
}
