using System;
using System.Net;
using System.Net.Http.Headers;

namespace Obrabex.Common.RestClient
{
    /// <summary>
    /// A REST call answered with an error status.
    /// </summary>
    public class RestRequestException : Exception
    {
        public RestRequestException(string message, HttpStatusCode statusCode, string reasonPhrase, HttpResponseHeaders headers, Exception inner)
            : base(message, inner)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; }
    }
}
