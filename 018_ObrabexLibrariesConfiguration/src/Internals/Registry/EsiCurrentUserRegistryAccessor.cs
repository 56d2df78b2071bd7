/*
 * Gives the base accessor the current user's settings object and a current-user fault for unknown
 * names. All name lookup and value conversion happen in the base.
 */
using Obrabex.Libraries.Configuration.Faults;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Libraries.Registrar.CurrentUser;

namespace Obrabex.Libraries.Configuration.Internals.Registry
{
    /// <summary>
    /// Reads settings from the current user's switch key (HKCU).
    /// </summary>
    internal sealed class EsiCurrentUserRegistryAccessor : EsiRegistryAccessor<ICurrentUserSettings>
    {
        private readonly IEsiRegistry _esiRegistry;

        public EsiCurrentUserRegistryAccessor(IEsiRegistry esiRegistry)
        {
            _esiRegistry = esiRegistry;
        }

        /// <summary>
        /// The base calls this on every read.
        /// </summary>
        protected override ICurrentUserSettings ReadSettings() => _esiRegistry.CurrentUserSwitch();

        /// <summary>
        /// Returned when no KeyDescription property matches the requested name.
        /// </summary>
        protected override Fault SettingNotSupported(string settingName) => new RegistryCurrentUserSettingNotSupportedFault(FaultSource.Create(), settingName);
    }
}
