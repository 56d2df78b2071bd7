using System;
using System.Linq;
using Obrabex.Libraries.Core.Extensions.Functional;
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Registry;

namespace Obrabex.Libraries.HealthCentre.ResiliencyKeys.Internals
{
    internal sealed class ResiliencyKeysProvider : IResiliencyKeysProvider
    {
        /// <summary>
        /// The add-in's registered name, which Outlook's resiliency lists use as the value name.
        /// </summary>
        internal const string AddInProgId = "Obrabex.Sdx.Office.Outlook";

        private readonly IRegKeyProvider _regKeyProvider;
        private readonly IResiliencyKeyFactory _resiliencyKeyFactory;

        public ResiliencyKeysProvider(IRegKeyProvider regKeyProvider, IResiliencyKeyFactory resiliencyKeyFactory)
        {
            _regKeyProvider = regKeyProvider;
            _resiliencyKeyFactory = resiliencyKeyFactory;
        }

        /// <summary>
        /// Outlook never disables an add-in in DoNotDisableAddinList (DWORD 1); the policy AddinList
        /// value "1" keeps it always enabled. Both under HKCU, which is not redirected: the paths are the
        /// same in each view, and the view only opens the base key.
        /// </summary>
        public ResiliencyKey[] GetExpectedResiliencyKeys(OfficeVersion officeVersion, RegView regView)
        {
            var office = $@"Microsoft\Office\{officeVersion.Name}\Outlook\Resiliency";
            return new[]
            {
                new ResiliencyKey(new ResiliencyKeyLocation(RegHive.CurrentUser,
                    $@"Software\{office}\DoNotDisableAddinList"), AddInProgId, RegValueKind.DWord, 1),
                new ResiliencyKey(new ResiliencyKeyLocation(RegHive.CurrentUser,
                    $@"Software\Policies\{office}\AddinList"), AddInProgId, RegValueKind.String, "1")
            };
        }

        /// <summary>
        /// None when the key or the value is absent; registry errors come back as faults.
        /// </summary>
        public Result<Maybe<ResiliencyKey>> GetActualResiliencyKey(RegView regView, ResiliencyKeyLocation location, string name)
        {
            return _regKeyProvider.OpenBaseKey(location.Hive, regView).Bind(baseKey =>
            {
                using (baseKey)
                {
                    return baseKey.OpenSubKey(location.Path).Bind(maybeKey => maybeKey.Map(
                        key =>
                        {
                            using (key)
                            {
                                return ReadValue(key, location, name);
                            }
                        },
                        () => Maybe<ResiliencyKey>.None().ToResult()));
                }
            });
        }

        private Result<Maybe<ResiliencyKey>> ReadValue(IRegKey key, ResiliencyKeyLocation location, string name)
        {
            // Value names are case-insensitive in the registry; the actual key keeps the stored name.
            return key.GetValueNames().Bind(names => names
                .FirstOrNone(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase))
                .Map(actualName => key.GetValueKind(actualName).Bind(kind => key.GetValue(actualName).Bind(data =>
                        _resiliencyKeyFactory.GetResiliencyKey(location.Hive, location.Path, actualName, kind, data)
                            .Bind(resiliencyKey => Maybe<ResiliencyKey>.Some(resiliencyKey).ToResult()))),
                    () => Maybe<ResiliencyKey>.None().ToResult()));
        }
    }
}
