using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Obrabex.Libraries.Configuration.Faults;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.Registrar.Attribute;

namespace Obrabex.Libraries.Configuration.Internals.Registry
{
    /// <summary>
    /// Looks a setting up on the hive's settings object by its KeyDescription name. A null value is
    /// an absent one; a bool is true only for exactly 1, as in the policy store.
    /// </summary>
    internal abstract class EsiRegistryAccessor<TSettings> : IEsiRegistryAccessor<TSettings>
    {
        public Result<Maybe<bool>> GetBool(string settingName) => Read(settingName, v => v is bool b ? b : Convert.ToInt64(v, CultureInfo.InvariantCulture) == 1);

        public Result<Maybe<int>> GetInt(string settingName) => Read(settingName, v => Convert.ToInt32(v, CultureInfo.InvariantCulture));

        public Result<Maybe<string>> GetString(string settingName) => Read(settingName, v => Convert.ToString(v, CultureInfo.InvariantCulture));

        public Result<Maybe<uint>> GetUint(string settingName) => Read(settingName, v => Convert.ToUInt32(v, CultureInfo.InvariantCulture));

        protected abstract TSettings ReadSettings();

        protected abstract Fault SettingNotSupported(string settingName);

        /// <summary>
        /// Returns false when the hive has no setting of that name.
        /// </summary>
        protected virtual bool TryGetValue(TSettings settings, string settingName, out object value)
        {
            var property = settings.GetType().GetProperties()
                .FirstOrDefault(p => string.Equals(p.GetCustomAttribute<KeyDescription>()?.Name, settingName, StringComparison.OrdinalIgnoreCase));

            value = property?.GetValue(settings);
            return property != null;
        }

        private Result<Maybe<T>> Read<T>(string settingName, Func<object, T> convert)
        {
            try
            {
                if (!TryGetValue(ReadSettings(), settingName, out var value))
                    return SettingNotSupported(settingName);

                return value == null ? Maybe<T>.None() : Maybe<T>.Some(convert(value));
            }
            catch (Exception e)
            {
                return new RegistryAccessorReadSettingFault(FaultSource.Create(), settingName, new BoundaryFault(FaultSource.Create(), e));
            }
        }
    }
}
