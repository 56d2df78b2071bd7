/*
 * Loads ESI server settings (server, identity provider and SPN hosts, Kerberos flag, EA folder
 * values) from machine registry keys, with per-domain subkeys taking precedence over the machine
 * default. GetDomain takes a domain from a user name, FindDomainKey matches it against the Domains
 * subkeys, and LoadFromRegistry follows alias values to the key that FromKey turns into a new
 * configuration. With no matching domain the machine Switch key is used, and without that the
 * current authentication server. Global-catalog state from IEsiRegistry decides whether the server
 * comes from a cached catalog result instead of the server value.
 */
using System;
using System.Linq;
using System.Security;
using Obrabex.Libraries.Registrar.Contract;
using Obrabex.Sdx.ClientServer.CSLib;
using Microsoft.Win32;

namespace Obrabex.Libraries.MachineEnvironments
{
    /// <summary>
    /// Represents the configuration and endpoints of an ESI server
    /// </summary>
    public sealed class EsiServerConfiguration : IEsiServerConfiguration
    {
        /// <summary>
        /// A 32-bit process uses the plain path, which the registry redirects into WOW6432Node; a
        /// 64-bit process names WOW6432Node directly, so both read the same 32-bit view.
        /// </summary>
        private const string RegistryGroup = @"Software\Obrabex\Switch";
        private const string RegistryGroupX64 = @"Software\Wow6432Node\Obrabex\Switch";
        private const string RegistryGroupDomain = RegistryGroup + @"\Domains";
        private const string RegistryGroupDomainX64 = RegistryGroupX64 + @"\Domains";
        /// <summary>
        /// Set only by the first constructor; instances built by FromKey and LoadDefault carry
        /// plain values and leave this null.
        /// </summary>
        private readonly IEsiRegistry _esiRegistry;

        public EsiServerConfiguration(IEsiRegistry esiRegistry)
        {
            _esiRegistry = esiRegistry;
        }

        public EsiServerConfiguration(string esiHost, string idpHost, string spnHost, bool useKerberos, string eaDisplayName, string eaUrl, int eaDisplayMode, bool gcContactRequired)
        {
            EsiHost = esiHost;
            IdpHost = idpHost?.Replace("adfs://", string.Empty);
            SpnHost = spnHost;
            UseKerberos = useKerberos;
            EaFolderDisplayName = eaDisplayName;
            EaFolderUrl = eaUrl;
            EaDisplayMode = eaDisplayMode;
            GcContactRequired = gcContactRequired;
        }

        public bool GcContactRequired { get; set; }

        public bool AdfsEnabled => !string.IsNullOrEmpty(IdpHost);

        public int EaDisplayMode { get; private set; }

        public string EaFolderDisplayName { get; private set; }

        public string EaFolderUrl { get; private set; }

        public string SpnHost { get; private set; }

        public bool UseKerberos { get; private set; }

        /// <summary>
        /// Fills the given configuration from the registry defaults and returns it.
        /// </summary>
        IEsiServerConfiguration IEsiServerConfiguration.LoadDefault(IEsiServerConfiguration configuration)
        {
            LoadDefault(configuration);
            return configuration;
        }

        /// <summary>
        /// Copies the loaded values into this instance. An empty domain or a read failure, for
        /// which Load returns null, loads the default as LoadOrDefault does.
        /// </summary>
        IEsiServerConfiguration IEsiServerConfiguration.Load(string domain)
        {
            // Overwrites this instance's values, so later readers of the container's shared
            // instance see the last loaded domain.
            var configuration = Load(domain) ?? LoadDefault();
            IdpHost          = configuration.IdpHost;
            EsiHost          = configuration.EsiHost;
            EaDisplayMode      = configuration.EaDisplayMode;
            SpnHost          = configuration.SpnHost;
            UseKerberos      = configuration.UseKerberos;
            EaFolderUrl        = configuration.EaFolderUrl;
            EaFolderDisplayName = configuration.EaFolderDisplayName;
            GcContactRequired = configuration.GcContactRequired;
            return configuration;
        }

        public IEsiServerConfiguration LoadOrDefault()
        {
            return Load(GetDomain(Environment.UserDomainName + "\\" + Environment.UserName)) ?? LoadDefault();
        }

        public string EsiHost { get; set; }

        public string IdpHost { get; set; }

        IEsiServerConfiguration IEsiServerConfiguration.LoadDefault()
        {
            return LoadDefault();
        }

        /// <summary>
        /// True as soon as the Domains key has at least one subkey.
        /// </summary>
        bool IEsiServerConfiguration.RequiresUsername => HasDomainKeys();

        string IEsiServerConfiguration.GetDomain(string username)
        {
            return GetDomain(username);
        }

        bool IEsiServerConfiguration.DomainKeyExists(string domain)
        {
            return FindDomainKey(domain) != null;
        }

        public static RegistryKey FindDomainKey(string domain)
        {
            var path = IntPtr.Size == 4 ? RegistryGroupDomain : RegistryGroupDomainX64;
            using (var baseKey = Registry.LocalMachine.OpenSubKey(path))
            {
                // Subkey names are compared case-insensitively with the current culture; the
                // matching subkey is returned open, while the base key is closed on leaving.
                var linksKey = baseKey?.GetSubKeyNames().FirstOrDefault(x => string.Equals(x, domain, StringComparison.CurrentCultureIgnoreCase));
                return linksKey == null ? null : baseKey.OpenSubKey(linksKey);
            }
        }

        public static string GetDomain(string switchId)
        {
            var index = (switchId ?? string.Empty).IndexOf(@"@", StringComparison.Ordinal);

            if (index >= 0 && switchId != null)
            {
                return switchId.Substring(index + 1, switchId.Length - index - 1);
            }

            index = (switchId ?? string.Empty).IndexOf(@"\", StringComparison.Ordinal);

            if (index > 0 && switchId != null)
            {
                return switchId.Substring(0, index);
            }

            return null;
        }

        public static bool HasDomainKeys()
        {
            var path = IntPtr.Size == 4 ? RegistryGroupDomain : RegistryGroupDomainX64;
            using (var key = Registry.LocalMachine.OpenSubKey(path))
            {
                return key?.GetSubKeyNames().Length > 0;
            }
        }

        public bool IsAdfsEnabled(string domain)
        {
            var config = Load(domain);
            return config != null && config.AdfsEnabled;
        }

        public bool IsSsoEnabled(string domain)
        {
            var config = Load(domain);
            // SSO needs both an identity provider host and the SSOEnabled flag, which defaults to
            // true when absent.
            return config != null && config.AdfsEnabled && config.UseKerberos;
        }

        public EsiServerConfiguration Load(string domain)
        {
            // Any registry exception is swallowed and reported as null, like an empty domain; a
            // non-empty domain with no matching key goes through LoadFromRegistry to the machine
            // default instead.
            try
            {
                if (!string.IsNullOrEmpty(domain))
                {
                    return LoadFromRegistry(domain);
                }
            }
            catch (Exception)
            {
                /* ignored */
            }

            return null;
        }

        public void LoadDefault(IEsiServerConfiguration config)
        {
            // Updates only IdpHost, EsiHost and, outside the pre-cached case, GcContactRequired;
            // the caller's other values stay as they were, and nothing changes when the Switch key
            // is missing.
            var path = IntPtr.Size == 4 ? RegistryGroup : RegistryGroupX64;
            using (var regKey = Registry.LocalMachine.OpenSubKey(path))
            {
                if (regKey != null)
                {
                    string serverName;
                    string idpName;

                    if (ShouldUsePreCachedCatalog())
                    {
                        serverName = string.IsNullOrEmpty(_esiRegistry.LocalMachineSwitch().GcOverride) ? _esiRegistry.CurrentUserSwitch().GcResult : _esiRegistry.LocalMachineSwitch().GcOverride;
                        idpName    = regKey.GetValue("IdentityProviderHost", "auto://") as string;
                    }
                    else
                    {
                        serverName = regKey.GetValue("server") as string;
                        config.GcContactRequired = ShouldUseGlobalCatalog();
                        idpName  = regKey.GetValue("IdentityProviderHost", serverName == null ? "auto://" : null) as string;
                    }

                    // A missing server from either branch falls back to the current authentication
                    // server.
                    serverName ??= AuthServerProfile.Current.AuthenticationServer;

                    config.IdpHost = idpName;
                    config.EsiHost = serverName;
                }
            }
        }

        public EsiServerConfiguration LoadDefault()
        {
            var path = IntPtr.Size == 4 ? RegistryGroup : RegistryGroupX64;
            using (var regKey = Registry.LocalMachine.OpenSubKey(path))
            {
                if (regKey != null)
                {
                    return FromKey(regKey);
                }
            }

            // Without a Switch key the configuration has only the authentication server, no IdP
            // host, Kerberos off and EA display mode Off.
            return new EsiServerConfiguration(AuthServerProfile.Current.AuthenticationServer, null, null, false, null, null, (int)MachineEnvironments.EaDisplayMode.Off, false);
        }

        private bool ShouldUseGlobalCatalog()
        {
            // True only with no machine or domain server key, the global-catalog toggle on (off
            // when unset), no cached GcResult and no GcOverride.
            return !(_esiRegistry.LocalMachineSwitch().ServerKeyExists ||
                     _esiRegistry.LocalMachineSwitch().DomainKeys.ServerKeyExists ||
                     !_esiRegistry.LocalMachineSwitch().FeatureToggle.GlobalCatalogIsEnabled.ValueOrDefault(() => false) ||
                     !string.IsNullOrEmpty(_esiRegistry.CurrentUserSwitch().GcResult)) &&
                   string.IsNullOrEmpty(_esiRegistry.LocalMachineSwitch().GcOverride);
        }

        public bool ShouldUsePreCachedCatalog()
        {
            // Shares the first three conditions with ShouldUseGlobalCatalog but needs a cached
            // GcResult or a GcOverride, so the two cannot both be true for the same registry
            // state.
            return !(_esiRegistry.LocalMachineSwitch().ServerKeyExists ||
                     _esiRegistry.LocalMachineSwitch().DomainKeys.ServerKeyExists ||
                     !_esiRegistry.LocalMachineSwitch().FeatureToggle.GlobalCatalogIsEnabled.ValueOrDefault(() => false)) &&
                   (!string.IsNullOrEmpty(_esiRegistry.CurrentUserSwitch().GcResult) ||
                    !string.IsNullOrEmpty(_esiRegistry.LocalMachineSwitch().GcOverride));
        }

        private EsiServerConfiguration FromKey(RegistryKey regKey)
        {
            string serverName;
            string idpName;

            if (ShouldUsePreCachedCatalog())
            {
                // GcOverride, when set, takes precedence over the user's cached GcResult.
                serverName = string.IsNullOrEmpty(_esiRegistry.LocalMachineSwitch().GcOverride) ? _esiRegistry.CurrentUserSwitch().GcResult : _esiRegistry.LocalMachineSwitch().GcOverride;
                idpName    = regKey.GetValue("IdentityProviderHost", "auto://") as string;
            }
            else
            {
                serverName = regKey.GetValue("server") as string;
                idpName    = regKey.GetValue("IdentityProviderHost", serverName == null ? "auto://" : null) as string;
            }

            serverName ??= AuthServerProfile.Current.AuthenticationServer;

            var spnHost        = regKey.GetValue("SpnHost") as string;
            var eaName       = regKey.GetValue("eafolderdisplayname") as string;
            var eaUrl        = regKey.GetValue("eafolderurl") as string;
            // An absent eafolderdisplaymode means On and an absent SSOEnabled means true;
            // unconvertible values fall back to the same defaults through GetInt and GetBoolean.
            int eaMode         = GetInt(regKey, "eafolderdisplaymode", (int) MachineEnvironments.EaDisplayMode.On);
            bool useKerberos   = GetBoolean(regKey, "SSOEnabled", true);

            return new EsiServerConfiguration(serverName, idpName, spnHost, useKerberos, eaName, eaUrl, eaMode, ShouldUseGlobalCatalog());
        }

        private static bool GetBoolean(RegistryKey regKey, string name, bool defaultValue)
        {
            try
            {
                if (regKey.GetValue(name) != null)
                {
                    // Any non-zero number, or a string converting to one, reads as true; a string
                    // such as "yes" fails conversion and the default is returned.
                    return Convert.ToInt32(regKey.GetValue(name)) != 0;
                }
            }
            catch (Exception)
            {
                /* ignored */
            }

            return defaultValue;
        }

        private static int GetInt(RegistryKey regKey, string name, int defaultValue)
        {
            try
            {
                if (regKey.GetValue(name) != null)
                {
                    return Convert.ToInt32(regKey.GetValue(name));
                }
            }
            catch (Exception)
            {
                /* ignored */
            }

            return defaultValue;
        }

        private EsiServerConfiguration LoadFromRegistry(string domain)
        {
            var domainName = FindDomainKey(domain);
            if (domainName != null)
            {
                // A non-empty alias redirects to another domain's key, so an alias of "B" on
                // domain A loads B's settings.
                var overrideDomain = domainName.GetValue("alias") as string;

                // If the override has been configured, use the other domain instead
                if (!string.IsNullOrEmpty(overrideDomain))
                {
                    return LoadFromRegistry(overrideDomain);
                }

                return FromKey(domainName);
            }

            // An unknown domain yields the machine default rather than null.
            return LoadDefault();
        }
    }
}
