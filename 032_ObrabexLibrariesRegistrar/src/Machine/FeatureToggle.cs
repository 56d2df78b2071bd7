/*
 * Exposes feature switches, read from the registry's feature values, as optional booleans. The
 * constructor has the switch key fill a private key collection once. Each property then searches
 * that collection by name, ignoring case, and yields no value when the name is absent. A present
 * entry always yields a boolean, so callers can tell a switch that is off from one that is unset.
 */
using System;
using Obrabex.Libraries.Core.Extensions.Functional;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.Registrar.Converter;
using Obrabex.Libraries.Registrar.Models;
using System.Collections.Generic;

namespace Obrabex.Libraries.Registrar.Machine 
{
    public class FeatureToggle : IFeatureToggle
    {
        /// <summary>
        /// This holds for SentPackages, GlobalCatalog, Analytics and EnforcePrevent: only the exact
        /// text "1" gives true, while "0", "true", " 1" or a null value give false.
        /// </summary>
        public Maybe<bool> SentPackageIsEnabled => _featureKeys.SwitchKeys.FirstOrNone(e => e.KeyName.Equals("SentPackages", StringComparison.OrdinalIgnoreCase))
                                                        .Bind(key => (key.Value == "1").ToMaybe());

        public Maybe<bool> GlobalCatalogIsEnabled => _featureKeys.SwitchKeys.FirstOrNone(e => e.KeyName.Equals("GlobalCatalog", StringComparison.OrdinalIgnoreCase))
                                                        .Bind(key => (key.Value == "1").ToMaybe());

        public Maybe<bool> AnalyticsIsEnabled => _featureKeys.SwitchKeys.FirstOrNone(e => e.KeyName.Equals("Analytics", StringComparison.OrdinalIgnoreCase))
                                                        .Bind(key => (key.Value == "1").ToMaybe());

        public Maybe<bool> EnforcePreventIsEnabled => _featureKeys.SwitchKeys.FirstOrNone(e => e.KeyName.Equals("EnforcePrevent", StringComparison.OrdinalIgnoreCase))
                                                        .Bind(key => (key.Value == "1").ToMaybe());

        /// <summary>
        /// Protect differs: its value is converted to an integer with a default of 1, and the
        /// switch is on when the result is 1.
        /// </summary>
        public Maybe<bool> ProtectIsEnabled => _featureKeys.SwitchKeys.FirstOrNone(e => e.KeyName.Equals("Protect", StringComparison.OrdinalIgnoreCase))
                                                        .Bind(key => ValueConverter.ToInt32OrDefault(key.Value, 1) == 1 ? true.ToMaybe() : false.ToMaybe());

        private readonly ObrabexKeys _featureKeys = new ObrabexKeys();
        /// <summary>
        /// Add throws on a duplicate name, so each of the five switch names may be added only once.
        /// </summary>
        private readonly Dictionary<string, bool> _featureKeyValues = new Dictionary<string, bool>();

        internal FeatureToggle(ILocalMachineSwitchKey switchKey)
        {
            // This must run before any property is read, since every property queries
            // _featureKeys.
            switchKey.RegistryFeatureValues(_featureKeys);

            AddReadableFeatureKeys();
        }

        private void AddReadableFeatureKeys()
        {
            _featureKeyValues.Add("SentPackages", false);
            _featureKeyValues.Add("GlobalCatalog", true);
            _featureKeyValues.Add("Analytics", false);
            _featureKeyValues.Add("EnforcePrevent", false);
            _featureKeyValues.Add("Protect", false);
        }
    }
}
