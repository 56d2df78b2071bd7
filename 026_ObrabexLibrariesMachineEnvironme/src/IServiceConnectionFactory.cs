using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CSLib;

namespace Obrabex.Libraries.MachineEnvironments
{
    /// <summary>
    /// Manages service connection objects
    /// </summary>
    public interface IServiceConnectionFactory
    {
        /// <summary>
        /// Creates a basic service connection based on CSLib's default constructor.
        /// </summary> 
        /// <returns>The new service connection</returns>
        IServiceConnection CreateServiceConnection();

        /// <summary>
        /// Creates a basic service connection using default authenticators and specified server.
        /// </summary> 
        /// <param name="server">The server to connect to, in format http(s)://servername[:port]</param>
        /// <returns>The new service connection</returns>
        IServiceConnection CreateServiceConnection(string server);

        /// <summary>
        /// Creates a basic connection object to be used where the configuration items are being extracted from the environment.
        /// </summary>
        /// <param name="username">The username to connect with</param>
        /// <param name="password">The password to connect with</param>
        /// <returns>The service connection provider</returns>
        IServiceConnection CreateServiceConnection(string username, Secret password);

        /// <summary>
        /// Creates a basic connection object that authenticates using specfied username and password.
        /// </summary>
        /// <param name="server">The server to connect to, in format http(s)://servername[:port]</param>
        /// <param name="username">The username to use</param>
        /// <param name="password">The password to use</param>
        /// <returns>The service connection provider</returns>
        IServiceConnection CreateServiceConnection(string server, string username, Secret password);

        /// <summary>
        /// Creates a connection with some adfs options
        /// </summary>
        /// <param name="userName">username</param>
        /// <param name="password">password</param>
        /// <returns>Service connection for adfs use</returns>
        IServiceConnection CreateAdfsServiceConnection(string userName, Secret password);

        /// <summary>
        /// Creates a connection for kerberos
        /// </summary>
        /// <returns>Service connection for kerberos use</returns>
        IServiceConnection CreateKerberosServiceConnection();

        /// <summary>
        /// Creates an esi service connection.
        /// </summary>
        IServiceConnection CreateEsiServiceConnection();
    }
}
