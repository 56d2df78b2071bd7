using System;
using System.Net;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Libraries.Transfers
{
    /// <summary>
    /// Uploads to an ftp location, passive where the location says so; ftps and ftpes locations run
    /// over TLS (explicit, on the ftp scheme that FtpWebRequest knows).
    /// </summary>
    internal sealed class FtpConnection : Connection
    {
        public FtpConnection(UploadLocation location, ITransferRequestCreate requests) : base(location, requests)
        {
        }

        protected override string UploadMethod => WebRequestMethods.Ftp.UploadFile;

        protected override Uri Target(string name)
        {
            var uri = base.Target(name);
            return uri.Scheme == Uri.UriSchemeFtp ? uri : new UriBuilder(uri) { Scheme = Uri.UriSchemeFtp }.Uri;
        }

        protected override WebRequest Request(Uri uri, string method)
        {
            var request = base.Request(uri, method);
            if (request is FtpWebRequest ftp)
            {
                ftp.UsePassive = Location.IsPassiveFtp;
                ftp.UseBinary = true;
                ftp.EnableSsl = Location.Protocol != UploadProtocol.Ftp;
            }
            return request;
        }
    }
}
