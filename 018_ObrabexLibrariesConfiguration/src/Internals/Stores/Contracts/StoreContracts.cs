namespace Obrabex.Libraries.Configuration.Internals.Stores.Contracts
{
    /// <summary>
    /// Placeholder: the stores import this namespace, nothing in it is used.
    /// </summary>
    internal static class StoreContracts
    {
    }
}
