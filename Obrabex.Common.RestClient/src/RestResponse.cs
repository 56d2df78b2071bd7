using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Obrabex.Common.RestClient
{
    /// <summary>
    /// A received response, validated (and, when owned, disposed) on GetResultAsync.
    /// </summary>
    public class RestResponse<T>
    {
        private readonly Func<HttpResponseMessage, Task<T>> _validate;
        private readonly HttpResponseMessage _response;
        private readonly bool _disposeResponse;

        public RestResponse(Func<HttpResponseMessage, Task<T>> validate, HttpResponseMessage response, bool disposeResponse)
        {
            _validate = validate ?? throw new ArgumentNullException(nameof(validate));
            _response = response;
            _disposeResponse = disposeResponse;
        }

        public async Task<T> GetResultAsync()
        {
            try
            {
                // The validator gets the response exactly as passed in, null included.
                return await _validate(_response).ConfigureAwait(false);
            }
            finally
            {
                // Runs even when validation throws. After GetResultAsync, an owned response must
                // not be read again.
                if (_disposeResponse) _response?.Dispose();
            }
        }
    }
}
