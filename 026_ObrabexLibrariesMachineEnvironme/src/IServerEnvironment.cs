namespace Obrabex.Libraries.MachineEnvironments
{
    /// <summary>
    ///     Provides an interface to getting at the server environment.
    /// </summary>
    public interface IServerEnvironment
    {
        /// <summary>
        /// Name of the server this environment reports on.
        /// </summary>
        string ServerName { get; }

        string EaFolderDisplayName { get; }

        string EaFolderUrl { get; }

        int EaDisplayMode { get; }
    }
}
