/*
 * A REST request type for RBP calls that also carries the calling software, a username and a
 * throttling flag. Its fluent methods change and return the same instance, so they can be chained.
 */
namespace Obrabex.Sdx.Rbp.Client
{
    using Obrabex.Common.RestClient;
    using Obrabex.Sdx.Rbp.Client.Models;
    using System.Net.Http;
    using System.Threading.Tasks;

    public class RbpRequest<TResponse> : RestRequest<TResponse, IRbpRequest>, IRbpRequest
    {
        public RbpRequest(
            RbpSoftware userAgent,
            HttpMethod method,
            RestRequestFactoryBase.ApiUri uri,
            System.Func<HttpResponseMessage, Task<TResponse>> validate)
            : base(method, uri, validate)
        {
            this.UserAgent = userAgent;
            // Throttling is on by default. Outside this assembly, only WithoutThrottling can
            // switch it off.
            this.EnableThrottling = true;
        }

        public RbpSoftware UserAgent { get; }

        public string Username { get; internal set; }

        public bool EnableThrottling { get; internal set; }

        public RbpRequest<TResponse> WithRequestId(string requestId)
        {
            if (requestId != null)
            {
                // Removing before adding keeps at most one X-Request-ID header. A null id leaves
                // any existing header in place.
                this.Headers.Remove("X-Request-ID");
                this.Headers.Add("X-Request-ID", requestId);
            }

            return this;
        }

        public RbpRequest<TResponse>  WithoutThrottling()
        {
            this.EnableThrottling = false;

            return this;
        }
    }
}
