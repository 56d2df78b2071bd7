/*
 * Wraps a Win32 RegistryKey behind IRegKey and turns exceptions from opening subkeys and reading
 * values into BoundaryFault results instead of letting them propagate. Each such call runs through
 * HandleException, which builds the fault source only when something fails. The wrapper owns the
 * key: disposing it disposes the underlying handle, and each opened subkey comes back as a new
 * RegKey that the caller must dispose.
 */
using System;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.Core.Functional;
using Microsoft.Win32;

namespace Obrabex.Libraries.HealthCentre.Registry.Internals
{
    internal sealed class RegKey : IRegKey
    {
        private readonly RegistryKey _registryKey;

        internal RegKey(RegistryKey registryKey)
        {
            _registryKey = registryKey ?? throw new ArgumentNullException(nameof(registryKey));
        }

        public string Name
        {
            get { return _registryKey.Name; }
        }

        public void Dispose()
        {
            _registryKey.Dispose();
        }

        public Result<Maybe<IRegKey>> OpenSubKey(string path)
        {
            return HandleException(
                () =>
                {
                    // A missing subkey gives null from OpenSubKey and is reported as an empty
                    // Maybe, not as a fault.
                    RegistryKey registryKey = _registryKey.OpenSubKey(path);
                    if (registryKey is null)
                    {
                        return Maybe<IRegKey>.None();
                    }
                    else
                    {
                        return Maybe<IRegKey>.Some(new RegKey(registryKey));
                    }
                },
                () => FaultSource.Create(nameof(OpenSubKey)));
        }

        public Result<string[]> GetValueNames()
        {
            return HandleException(
                () => _registryKey.GetValueNames(),
                () => FaultSource.Create(nameof(GetValueNames)));
        }

        public Result<RegValueKind> GetValueKind(string name)
        {
            return HandleException(
                () => RegValueKind.FromRegistryValueKind(_registryKey.GetValueKind(name)),
                () => FaultSource.Create(nameof(GetValueKind)));
        }

        public Result<object> GetValue(string name)
        {
            return HandleException(
                () => _registryKey.GetValue(name),
                () => FaultSource.Create(nameof(GetValue)));
        }

        private Result<T> HandleException<T>(Func<T> func, Func<FaultSource> faultSourceProvider)
        {
            try
            {
                return func();
            }
            catch (Exception exception)
            {
                return new BoundaryFault(faultSourceProvider(), exception);
            }
        }
    }
}
