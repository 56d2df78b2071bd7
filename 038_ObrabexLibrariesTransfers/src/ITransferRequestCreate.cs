/*
 * Internal contract for building a WebRequest from a URI, method and credentials.
 */
using System.Net;

namespace Obrabex.Libraries.Transfers
{
    internal interface ITransferRequestCreate
    {
        WebRequest Create(System.Uri uri, string method, ICredentials credentials);
    }
}
