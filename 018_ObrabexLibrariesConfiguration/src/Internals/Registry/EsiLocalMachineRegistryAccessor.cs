/*
 * Machine-hive accessor that adds feature toggles to the base name lookup. Names that start with
 * the prefix are resolved by reflection on IFeatureToggle, and all other names fall through to the
 * KeyDescription search.
 */
using System;
using Obrabex.Libraries.Configuration.Faults;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Libraries.Registrar.Machine;

namespace Obrabex.Libraries.Configuration.Internals.Registry
{
    /// <summary>
    /// Reads settings from the machine's switch key (HKLM); "Features.X" reads FeatureToggle.XIsEnabled.
    /// </summary>
    internal sealed class EsiLocalMachineRegistryAccessor : EsiRegistryAccessor<ILocalMachineSettings>
    {
        private const string FeaturePrefix = "Features.";
        private readonly IEsiRegistry _esiRegistry;

        public EsiLocalMachineRegistryAccessor(IEsiRegistry esiRegistry)
        {
            _esiRegistry = esiRegistry;
        }

        protected override ILocalMachineSettings ReadSettings() => _esiRegistry.LocalMachineSwitch();

        protected override Fault SettingNotSupported(string settingName) => new RegistryLocalMachineSettingNotSupportedFault(FaultSource.Create(), settingName);

        protected override bool TryGetValue(ILocalMachineSettings settings, string settingName, out object value)
        {
            // The prefix test ignores case, but GetProperty with no binding flags matches the
            // property name exactly.
            if (!settingName.StartsWith(FeaturePrefix, StringComparison.OrdinalIgnoreCase))
                return base.TryGetValue(settings, settingName, out value);

            // For example, "Features.Dlp" looks for a property named DlpIsEnabled.
            var property = typeof(IFeatureToggle).GetProperty(settingName.Substring(FeaturePrefix.Length) + "IsEnabled");
            var toggle = property?.GetValue(settings.FeatureToggle) as Maybe<bool>;

            // A toggle with no value, or a property that is not a Maybe<bool>, gives null, which
            // the base turns into None.
            value = toggle != null && toggle.HasValue ? (object)toggle.Value : null;
            // A known toggle name reports true even without a value, so no SettingNotSupported
            // fault is raised for it.
            return property != null;
        }
    }
}
