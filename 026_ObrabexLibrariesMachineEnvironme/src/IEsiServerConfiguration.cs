namespace Obrabex.Libraries.MachineEnvironments
{
    /// <summary>
    /// Contains details for a specific esi server.
    /// </summary>
    public interface IEsiServerConfiguration
    {
        string EaFolderDisplayName { get; }
        string EaFolderUrl { get; }
        int EaDisplayMode { get; }
        /// <summary>
        /// Read on each cache access, so changing it redirects later reads and writes to another
        /// server's folders.
        /// </summary>
        string EsiHost { get; set; }
        string IdpHost { get; set; }
        bool RequiresUsername { get; }
        bool GcContactRequired { get; set; }
        /// <summary>
        /// Loads default configuration from local machine
        /// </summary>
        IEsiServerConfiguration LoadDefault();

        /// <summary>
        /// Loads default configuration overriding with supplied environment
        /// </summary>
        IEsiServerConfiguration LoadDefault(IEsiServerConfiguration configuration);

        /// <summary>
        /// Loads the configuration for the given domain. DomainKeyExists can check for it first.
        /// </summary>
        IEsiServerConfiguration Load(string domain);

        /// <summary>
        /// Returns the domain's configuration if one is found, otherwise the machine default.
        /// </summary>
        IEsiServerConfiguration LoadOrDefault();

        bool DomainKeyExists(string domain);
        string GetDomain(string username);
    }
}
