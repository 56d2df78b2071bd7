/*
 * Locates and deletes the per-host refresh token file under local application data.
 */
using System;
using System.IO;
using Obrabex.Libraries.MachineEnvironments;

namespace Obrabex.ControlLibraries.Authentication.Services.Token
{
    public sealed class TokenStore : ITokenStore
    {
        private readonly IEsiServerConfiguration _serverConfiguration;

        public TokenStore(IEsiServerConfiguration serverConfiguration)
        {
            _serverConfiguration = serverConfiguration;
        }

        public string TokenPath()
        {
            var adminData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            // For a host <host> the file is LocalApplicationData\obrabex\6\<host>\refresh.token;
            // the path is rebuilt on every call, so it follows changes to EsiHost.
            var tokenRoot = Path.Combine(adminData, "obrabex", "6", _serverConfiguration.EsiHost);

            return Path.Combine(tokenRoot, "refresh.token");
        }

        public void Delete()
        {
            if (File.Exists(TokenPath())) File.Delete(TokenPath());
        }
    }
}
