using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Obrabex.Common.RestClient
{
    /// <summary>
    /// Sends the requests a <typeparamref name="TFactory"/> builds to one base address.
    /// </summary>
    public abstract class RestClientBase<TFactory, TInfo> where TFactory : RestRequestFactoryBase
    {
        /// <summary>
        /// Throttled requests leave at most one per interval.
        /// </summary>
        private static readonly TimeSpan ThrottleInterval = TimeSpan.FromMilliseconds(100);

        /// <summary>
        /// Guards _httpClient, _proxy and _nextSlotUtc. These fields are read and written from
        /// concurrent requests.
        /// </summary>
        private readonly object _sync = new object();
        private HttpClient _httpClient;
        private IWebProxy _proxy;
        /// <summary>
        /// The earliest time the next throttled request may leave. It starts at MinValue, so the
        /// first call never waits.
        /// </summary>
        private DateTime _nextSlotUtc;

        protected RestClientBase(Uri baseAddress, TFactory factory)
        {
            BaseAddress = baseAddress;
            Factory = factory;
        }

        public Uri BaseAddress { get; }

        protected TFactory Factory { get; }

        /// <summary>
        /// A new proxy takes effect with the next request, on a new HttpClient.
        /// </summary>
        public IWebProxy Proxy
        {
            get => _proxy;
            set
            {
                lock (_sync)
                {
                    _proxy = value;
                    // Clearing the client makes the next HttpClient access build one through
                    // CreateHttpClient, using the new proxy.
                    _httpClient = null;
                }
            }
        }

        /// <summary>
        /// Created on first use, so that a derived CreateHttpClient sees the derived fields.
        /// </summary>
        protected HttpClient HttpClient
        {
            get
            {
                lock (_sync) return _httpClient ?? (_httpClient = CreateHttpClient(BaseAddress));
            }
        }

        protected virtual HttpClient CreateHttpClient(Uri baseUri)
        {
            var handler = new HttpClientHandler();
            // Without a proxy, the handler keeps its default proxy settings.
            if (_proxy != null) handler.Proxy = _proxy;
            return new HttpClient(handler) { BaseAddress = baseUri };
        }

        protected virtual Task AuthenticateAsync(HttpRequestMessage request, CancellationToken cancellationToken) => Task.CompletedTask;

        protected Task ThrottleAsync(CancellationToken cancellationToken)
        {
            TimeSpan wait;
            lock (_sync)
            {
                var now = DateTime.UtcNow;
                // Slots are handed out in call order. If the next slot is 50 ms ahead, this call
                // waits 50 ms and the following one is booked 150 ms ahead.
                var slot = _nextSlotUtc > now ? _nextSlotUtc : now;
                _nextSlotUtc = slot + ThrottleInterval;
                wait = slot - now;
            }

            // The wait runs outside the lock, so other callers can book later slots meanwhile. A
            // cancelled wait still keeps its slot booked.
            return wait > TimeSpan.Zero ? Task.Delay(wait, cancellationToken) : Task.CompletedTask;
        }

        public virtual async Task<RestResponse<TResponse>> GetResponseAsync<TResponse>(Func<TFactory, RestRequest<TResponse, TInfo>> requestGenerator, HttpCompletionOption option = HttpCompletionOption.ResponseContentRead, CancellationToken cancellationToken = default)
        {
            if (requestGenerator == null) throw new ArgumentNullException(nameof(requestGenerator));

            // The request is disposed when sending ends. The response is not disposed here,
            // because RestResponse owns it (true) and disposes it after validation.
            using (var request = requestGenerator(Factory))
            {
                // Authentication runs on every request, after the factory builds it and before it
                // is sent.
                await AuthenticateAsync(request, cancellationToken).ConfigureAwait(false);
                var response = await HttpClient.SendAsync(request, option, cancellationToken).ConfigureAwait(false);
                return new RestResponse<TResponse>(request.Validate, response, true);
            }
        }

        /// <summary>
        /// Uses the default ResponseContentRead, so the body is fully buffered before validation
        /// runs.
        /// </summary>
        public async Task<TResponse> ExecuteAsync<TResponse>(Func<TFactory, RestRequest<TResponse, TInfo>> requestGenerator, CancellationToken cancellationToken = default) =>
            await (await GetResponseAsync(requestGenerator, cancellationToken: cancellationToken).ConfigureAwait(false)).GetResultAsync().ConfigureAwait(false);
    }
}
