using System;
using System.Net;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.Transfers
{
    /// <summary>
    /// Uploads to an http(s) location with its HTTP method (PUT when none is set), through its proxy,
    /// skipping the server certificate check where the location says so. HTTP lists no directories
    /// and deletes no files.
    /// </summary>
    internal sealed class HttpConnection : Connection
    {
        public HttpConnection(UploadLocation location, ITransferRequestCreate requests) : base(location, requests)
        {
        }

        protected override string UploadMethod => string.IsNullOrEmpty(Location.HttpMethod) ? WebRequestMethods.Http.Put : Location.HttpMethod;

        protected override WebRequest Request(Uri uri, string method)
        {
            var request = base.Request(uri, method);
            if (request is HttpWebRequest http)
            {
                http.AllowWriteStreamBuffering = false;
                if (Location.Proxy?.Uri != null)
                {
                    http.Proxy = new WebProxy(Location.Proxy.Uri) { Credentials = Location.Proxy.Credentials };
                }
                if (Location.SkipSSLValidation)
                {
                    http.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
                }
            }
            return request;
        }
    }
}
