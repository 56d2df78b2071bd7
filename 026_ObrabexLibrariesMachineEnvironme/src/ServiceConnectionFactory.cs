/*
 * Creates IServiceConnection instances either from explicit credentials or from a token obtained
 * through the federated token exchange. Token-based connections target the configured ESI host, or
 * the current authentication server when that host is empty, and pass the token as the password
 * with no username; the IdP host for the exchange also comes from the injected configuration.
 */
using System;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CSLib;

namespace Obrabex.Libraries.MachineEnvironments
{
    public sealed class ServiceConnectionFactory : IServiceConnectionFactory
    {
        private readonly IEsiServerConfiguration _configuration;

        public ServiceConnectionFactory(IEsiServerConfiguration configuration)
        {
            _configuration = configuration ?? throw new NullReferenceException();
        }

        public IServiceConnection CreateServiceConnection()
        {
            return new ServiceConnection();
        }

        public IServiceConnection CreateServiceConnection(string server)
        {
            return new ServiceConnection(server);
        }

        public IServiceConnection CreateServiceConnection(string server, string username, Secret password)
        {
            return new ServiceConnection(server, username, password);
        }

        /// <summary>
        /// Uses EsiHost as configured, without the authentication-server fallback applied to the
        /// token-based connections.
        /// </summary>
        public IServiceConnection CreateServiceConnection(string username, Secret password)
        {
            return new ServiceConnection(_configuration.EsiHost, username, password);
        }

        public IServiceConnection CreateAdfsServiceConnection(string userName, Secret password)
        {
            // The token is exchanged against GetAuthenticationServer, and the connection targets
            // the same server.
            var token = FetchObrabexTokenUsingUsernamePassword(userName, password);
            var secret = Secret.FromString(token);
            Secret.Zeroize(token);

            return new ServiceConnection(GetAuthenticationServer(), null, secret);
        }

        public IServiceConnection CreateKerberosServiceConnection()
        {
            // The token provider is given no credentials here, unlike the username and password
            // path.
            return new ServiceConnection(GetAuthenticationServer(), null, Secret.FromString(FetchObrabexTokenUsingKerberos()));
        }

        public IServiceConnection CreateEsiServiceConnection()
        {
            // Builds its connection the same way as CreateKerberosServiceConnection.
            return new ServiceConnection(GetAuthenticationServer(), null, Secret.FromString(FetchObrabexTokenUsingKerberos()));
        }

        private string FetchObrabexTokenUsingUsernamePassword(string username, Secret password)
        {
            // Both token fetches send a TokenRequest built with its default constructor.
            return Obrabex.Sdx.ClientServer.CSLib.FederatedTokenExchange.TokenProviderFactory.GetTokenProvider(GetAuthenticationServer(), _configuration.IdpHost, username, password).GetToken(new Obrabex.Sdx.ClientServer.CSLib.cp.v1.TokenRequest());
        }

        private string FetchObrabexTokenUsingKerberos()
        {
            return Obrabex.Sdx.ClientServer.CSLib.FederatedTokenExchange.TokenProviderFactory.GetTokenProvider(GetAuthenticationServer(), _configuration.IdpHost, null).GetToken(new Obrabex.Sdx.ClientServer.CSLib.cp.v1.TokenRequest());
        }

        private string GetAuthenticationServer()
        {
            // Read on every call, so a later change to the shared configuration's EsiHost affects
            // the next connection.
            return string.IsNullOrEmpty(_configuration.EsiHost) ? AuthServerProfile.Current.AuthenticationServer : _configuration.EsiHost;
        }
    }
}
