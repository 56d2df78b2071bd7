using System;
using System.Net;

namespace Obrabex.Libraries.Transfers
{
    /// <summary>
    /// Makes the WebRequests of the connections (HttpWebRequest for http(s), FtpWebRequest for ftp).
    /// </summary>
    internal sealed class TransferRequestCreate : ITransferRequestCreate
    {
        public WebRequest Create(Uri uri, string method, ICredentials credentials)
        {
            var request = WebRequest.Create(uri);
            request.Method = method;
            if (credentials != null)
            {
                request.Credentials = credentials;
            }
            return request;
        }
    }
}
