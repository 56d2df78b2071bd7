/*
 * String names of token types, compared with the type segment that TokenDetails parses to decide
 * composing rights, federation, service and refresh handling.
 */
namespace Obrabex.Sdx.ClientServer.CommonData
{
    public static class TokenTypes
    {
        public const string Full = "Full";
        public const string ViaSSO = "ViaSSO";
        public const string Refresh = "Refresh";
        public const string ViaRefresh = "ViaRefresh";
        public const string None = "None";
        public const string ServiceAuth = "ServiceAuth";
        public const string WebReader = "WebReader";
        public const string FederationProxy = "FederationProxy";
        public const string Restricted = "Restricted";

        public static string SsoDirect = "SsoDirect";
    }
}
