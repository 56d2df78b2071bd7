using System;

namespace Obrabex.Libraries.Registrar.Contract
{
    /// <summary>
    /// Holds one shared instance per type, so transient registries see the same snapshot.
    /// </summary>
    public interface ILifetimeManager
    {
        T Instance<T>(Func<T> create) where T : class;
        void Renew<T>(Func<T> create) where T : class;
    }

    public interface IProductRequirements
    {
    }

    public interface IOutlookRegistry
    {
    }
}
