/*
 * Immutable pair of an SSO client configuration and a username, passed between login steps to say
 * how that user signs in.
 */
using Obrabex.Sdx.ClientServer.CommonData;

namespace Obrabex.ControlLibraries.Authentication
{
    public sealed class LogonType
    {
        public LogonType(ClientSsoConfiguration configuration, string username)
        {
            Configuration = configuration;
            Username = username;
        }

        public ClientSsoConfiguration Configuration { get; }

        public string Username { get; }
    }
}
