using System.Linq;

namespace Obrabex.Libraries.MachineEnvironments
{
    /// <summary>
    /// A wrapper around the user registry for the Obrabex Switch data
    /// </summary>
    public sealed class ServerEnvironment : IServerEnvironment
    {
        /// <summary>
        /// Creates a new instance of the ServerEnvironment class
        /// </summary>
        /// <param name="configuration">The default Esi configuration</param>
        public ServerEnvironment(IEsiServerConfiguration configuration)
        {
            // The injected configuration is replaced by the per-user result, or by the machine
            // default.
            configuration = configuration.LoadOrDefault();

            ServerName        = SwitchServer(configuration.EsiHost);
            EaFolderDisplayName = configuration.EaFolderDisplayName;
            EaFolderUrl        = configuration.EaFolderUrl;
            EaDisplayMode      = configuration.EaDisplayMode;
        }

        /// <summary>
        /// Gets the name of the EA folder as entered into Switch
        /// </summary>
        public string EaFolderDisplayName { get; }

        /// <summary>
        /// Gets the url of the EA folder typed into Switch
        /// </summary>
        public string EaFolderUrl { get; }

        /// <summary>
        /// Gets an integer value that indicates the current status of the old EA folder
        /// </summary>
        public int EaDisplayMode { get; }

        /// <summary>
        /// Gets the remote machine name
        /// </summary>
        public string ServerName { get; }

        /// <summary>
        /// Parses the server name from the connecction string
        /// </summary>
        /// <param name="server">The server.</param>
        /// <returns></returns>
        private string SwitchServer(string server)
        {
            // Throws when EsiHost is null. For "a|b" this returns "a", and with no '|' the whole
            // string comes back.
            var parts = server.Split('|');
            if (parts.Length != 1)
            {
                return parts[0];
            }

            return server;
        }
    }
}
