namespace Obrabex.Libraries.ServiceConnections.Rbp
{
    /// <summary>
    ///     Interface to prevent other libraries needing to reference single-sign-on-client to clear down their caches.
    /// </summary>
    public interface IClearableCache
    {
        /// <summary>
        ///     Clear down the cache.
        /// </summary>
        void ClearCache();
    }
}
