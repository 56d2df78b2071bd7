/*
 * Creates token providers. Both overloads return a WifTokenProvider: one gets an explicit username
 * and password, the other gets neither but takes an optional spnServer.
 */
using System.Diagnostics.CodeAnalysis;
using Obrabex.Common.Crypto;


namespace Obrabex.Sdx.ClientServer.CSLib.FederatedTokenExchange {
    public static class TokenProviderFactory {
        public static IObrabexTokenProvider GetTokenProvider(string esiServer, string ssoServer, string username, Secret password) {
            return new WifTokenProvider(esiServer, ssoServer, username, password);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static IObrabexTokenProvider GetTokenProvider(string esiServer, string ssoServer, string spnServer = null) {
            return new WifTokenProvider(esiServer, ssoServer, spnServer);
        }
    }
}
