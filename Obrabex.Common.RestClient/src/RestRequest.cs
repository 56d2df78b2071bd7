using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Obrabex.Common.RestClient
{
    /// <summary>
    /// A request that knows how to turn its response into a <typeparamref name="TResponse"/>.
    /// </summary>
    public class RestRequest<TResponse, TInfo> : HttpRequestMessage
    {
        private readonly Func<HttpResponseMessage, Task<TResponse>> _validate;

        public RestRequest(HttpMethod method, RestRequestFactoryBase.ApiUri uri, Func<HttpResponseMessage, Task<TResponse>> validate)
            : base(method, uri)
        {
            _validate = validate ?? throw new ArgumentNullException(nameof(validate));
        }

        public Task<TResponse> Validate(HttpResponseMessage response) => _validate(response);
    }
}
