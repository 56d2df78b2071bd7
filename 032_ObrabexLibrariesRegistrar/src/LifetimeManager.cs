/*
 * Keeps one instance per requested type. Instance builds it on the first request and returns the
 * stored one after that, and Renew replaces it, so EsiRegistry's machine settings stay a snapshot
 * until refreshed.
 */
using System;
using System.Collections.Generic;
using Obrabex.Libraries.Registrar.Contract;

namespace Obrabex.Libraries.Registrar
{
    public sealed class LifetimeManager : ILifetimeManager
    {
        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public T Instance<T>(Func<T> create) where T : class
        {
            lock (_instances)
            {
                if (!_instances.TryGetValue(typeof(T), out var instance))
                {
                    _instances[typeof(T)] = instance = create();
                }

                return (T)instance;
            }
        }

        public void Renew<T>(Func<T> create) where T : class
        {
            // The new instance is built outside the lock, so readers keep getting the old one
            // until the swap below.
            var instance = create();
            lock (_instances)
            {
                _instances[typeof(T)] = instance;
            }
        }
    }

    internal sealed class ProductRequirements : IProductRequirements
    {
        private ProductRequirements()
        {
        }
    }

    internal sealed class OutlookRegistry : IOutlookRegistry
    {
        private OutlookRegistry()
        {
        }
    }
}
