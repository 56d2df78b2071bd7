/*
 * Sends requests to an Rbp REST service: authenticates each one with a cached or freshly obtained
 * API token, adjusts bodies to fit what each server accepts, and merges a forked
 * recipient-expansion call into opinion lookups. GetResponseAsync is the central pipeline; it
 * calls AuthenticateAsync, which calls AuthenticateCoreAsync to trade a ticket and nonce for a
 * token. Server quirks are learned per base address in a static dictionary shared by all
 * instances. That map is filled from 422 validation errors and from how the expand call answers,
 * and cleared when the auth response carries a capabilities header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Obrabex.Common.Crypto;
using Obrabex.Common.RestClient;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Sdx.Rbp.Client
{
	public class RbpClient : RestClientBase<RbpRequestFactory, IRbpRequest>
	{
		/// <summary>
		/// Bit flags recorded per server; PutMessageMask (0x1f) is the union of the five
		/// PutMessageAvoid flags, while the two expand flags are written so that at most one of
		/// them is set.
		/// </summary>
		[Flags]
		private enum Compat
		{
			None = 0,
			PutMessageAvoidReferences = 1,
			PutMessageAvoidTags = 2,
			PutMessageAvoidSentBy = 4,
			PutMessageAvoidSource = 8,
			PutMessageAvoidFromDisplay = 0x10,
			PutMessageMask = 0x1f,

			ExplicitExpand = 0x400,
			NoExplicitExpand = 0x800
		}

		public delegate byte[] GetTicketDelegate(string nonce, string username, string serviceName);
		public delegate Task<byte[]> GetTicketDelegateAsync(string nonce, string username, string serviceName, CancellationToken cancel);

		private const string RbpAuthEndpoint = "authentication/apitoken/from-esi-ticket";
		/// <summary>
		/// Subtracted from long token lifetimes so a cached token is refreshed before the server
		/// expires it; see the expiry calculation in AuthenticateCoreAsync.
		/// </summary>
		private const int ExpiryBufferSec = 5 * 60;
		/// <summary>
		/// Single-slot gate that serializes token lookup and refresh so concurrent requests on one
		/// client do not each fetch a new token.
		/// </summary>
		private readonly SemaphoreSlim _semaphoreSlim = new SemaphoreSlim(1, 1);

		private readonly IRbpTokenCache _tokenCache;
		private readonly string _serviceName;
		private readonly GetTicketDelegate _getTicket;
		private readonly GetTicketDelegateAsync _getTicketAsync;
		private readonly TimeSpan? _requestTimeout;
		public RbpClient(Uri rbpService, string serviceName, IRbpTokenCache tokenCache, TimeSpan? requestTimeout = default)
			: base(rbpService, new RbpRequestFactory())
		{
			// An empty service name falls back to the host of the service URI, which becomes the
			// key for ticket lookups and the name passed to the ticket delegates.
			if (String.IsNullOrEmpty(serviceName)) serviceName = rbpService?.Host;

			_serviceName = serviceName;
			_tokenCache = tokenCache;
			_requestTimeout = requestTimeout;
			// Placeholder so a client built without a ticket source fails only when a token
			// actually has to be fetched.
			_getTicket = (nonce, user, _) => throw new InvalidOperationException("Invalid invocation. Pass getTicket/getTicketAsync delegate");
		}

		public RbpClient(Uri rbpService, string serviceName, GetTicketDelegate getTicket, IRbpTokenCache tokenCache, TimeSpan? requestTimeout = default)
			: this(rbpService, serviceName, tokenCache, requestTimeout)
		{
			if (getTicket != null) _getTicket = getTicket;
		}

		public RbpClient(Uri rbpService, string serviceName, GetTicketDelegateAsync getTicketAsync, IRbpTokenCache tokenCache, TimeSpan? requestTimeout = default)
			: this(rbpService, serviceName, tokenCache, requestTimeout)
		{
			if (getTicketAsync != null)
			{
				// Clearing the sync delegate makes AuthenticateAsync take the async branch, since
				// it checks _getTicket first.
				_getTicket = null;
				_getTicketAsync = getTicketAsync;
			}
		}

		protected override HttpClient CreateHttpClient(Uri baseUri)
		{
			var httpClient = base.CreateHttpClient(baseUri);
			if (httpClient != null && _requestTimeout.HasValue) httpClient.Timeout = _requestTimeout.Value;
			return httpClient;
		}

		/// <summary>
		/// Shared by every instance and keyed by base address, so one client's discoveries apply to
		/// all; every read and write takes a lock on the dictionary.
		/// </summary>
		private static readonly Dictionary<Uri, Compat> s_compatibility = new Dictionary<Uri, Compat>();
		public override async Task<RestResponse<TResponse>> GetResponseAsync<TResponse>(Func<RbpRequestFactory, RestRequest<TResponse, IRbpRequest>> requestGenerator, HttpCompletionOption option = HttpCompletionOption.ResponseContentRead, CancellationToken cancellationToken = default)
		{
			if (requestGenerator == null) throw new ArgumentNullException(nameof(requestGenerator));

			// Limits 401 recovery to one token invalidation and retry per call.
			var keyTokenInvalidated = false;

			// Each attempt builds a fresh request from the generator, because the finally block
			// disposes the previous request whenever control leaves the try, including through
			// goto retry.
			retry:
			cancellationToken.ThrowIfCancellationRequested();
			var request = requestGenerator(Factory);

			try
			{
				var opRequest = default(RbpRequest<GetOpinionResponse>);

				var property = request as IRbpRequest;
				if (property?.EnableThrottling == true) await ThrottleAsync(cancellationToken).ConfigureAwait(false);

				await AuthenticateAsync(request, cancellationToken).ConfigureAwait(false);

				// Only PutMessage requests and DELETE requests with a body can be rewritten for
				// compatibility or can teach new flags from a 422.
				var compatMask = (request is RbpRequest<PutMessageResponse> || request.Method == HttpMethod.Delete) && request.Content != null;

				Compat compat;
				lock (s_compatibility) s_compatibility.TryGetValue(BaseAddress, out compat);
				if (compatMask && (compat & Compat.PutMessageMask) != 0)
				{
					var json = await request.Content.ReadAsStringAsync().ConfigureAwait(false);
					// A DELETE body holds a single message object, while a PutMessage body holds
					// an array; both are rewritten as the same type and serialized back in the
					// same shape below.
					var info = request.Method == HttpMethod.Delete ? new[] { RbpRequestFactory.Json.FromJson<PutMessageInformation>(json) } : RbpRequestFactory.Json.FromJson<PutMessageInformation[]>(json);

					foreach (var item in info)
					{
						if ((compat & Compat.PutMessageAvoidReferences) != 0)
						{
							item.References = null;
							item.ParentConversationIndex = null;
						}
						if ((compat & Compat.PutMessageAvoidTags) != 0) item.Tags = null;
						if ((compat & Compat.PutMessageAvoidSentBy) != 0) item.SentBy = null;
						if ((compat & Compat.PutMessageAvoidSource) != 0) item.Source = null;
						if ((compat & Compat.PutMessageAvoidFromDisplay) != 0)
						{
							item.IsSent = default(Boolean?);
							item.FromDisplayName = item.SenderDisplayName = null;
						}
					}

					request.Content = new StringContent(request.Method == HttpMethod.Delete ? RbpRequestFactory.Json.ToJson(info[0]) : RbpRequestFactory.Json.ToJson(info), Encoding.UTF8, "application/json");
				}

				// A request ID is ensured before authentication also reads it, since the auth call
				// reuses it with an "/auth" suffix.
				if (!request.Headers.Contains("X-Request-ID")) request.Headers.Add("X-Request-ID", Guid.NewGuid().ToString());

				var method = default(HttpResponseMessage);

				// Fallback result builder used only by the catch below: it validates the opinion
				// response and flags the expansion as failed.
				var validate = new Func<HttpResponseMessage, Task<TResponse>>(async m =>
				{
					var result = await opRequest.Validate(m).ConfigureAwait(false);
					result.IsExpandFailed = true;

					return (TResponse)(Object)result;
				});

				opRequest = request as RbpRequest<GetOpinionResponse>;
				// Expansion is forked unless the server is recorded as NoExplicitExpand only; with
				// no flags yet, the expand call is tried to discover support.
				if (opRequest != null && (compat & (Compat.ExplicitExpand | Compat.NoExplicitExpand)) != Compat.NoExplicitExpand && request.Content != null)
				{
					var json = await request.Content.ReadAsStringAsync().ConfigureAwait(false);
					var getOp = RbpRequestFactory.Json.FromJson<GetOpinionRequest>(json);
					if (RbpHelper.IsExpansionRequired(getOp))
					{
						var expandRequest = Factory.ExpandRecipients(RbpHelper.ForkExpandRequest(getOp));
						// The expand call reuses the Authorization header that AuthenticateAsync
						// just set, which is why a 401 on either call invalidates the same token.
						expandRequest.Headers.Authorization = request.Headers.Authorization;
						setUserAgent(expandRequest, null);

						var expandTask = HttpClient.SendAsync(expandRequest, cancellationToken);
						var opinionTask = default(Task<HttpResponseMessage>);

						var isCompat = (compat & Compat.ExplicitExpand) != 0;
						// On servers known to support the separate expand call, a request that
						// only asks for expansion skips the opinion call; its null result is
						// handled as "opinion not sent" below.
						if (isCompat && RbpHelper.IsExpandOnly(getOp))
						{
							opinionTask = Task.FromResult<HttpResponseMessage>(null);
						}
						else
						{
							// On such servers the expansion-related fields are stripped from the
							// opinion body, so the server does no expansion work twice.
							if (isCompat)
							{
								if (getOp?.Recipients != null)
								{
									foreach (var item in getOp.Recipients)
									{
										if (item != null)
										{
											item.ExpandId = null;
											item.ETag = null;
										}
									}
								}
								getOp.Expand = null;
								getOp.MemberOf = null;

								request.Content = new StringContent(RbpRequestFactory.Json.ToJson(getOp), Encoding.UTF8, "application/json");
							}

							opinionTask = HttpClient.SendAsync(request, cancellationToken);
						}

						try
						{
							await Task.WhenAll(expandTask, opinionTask).ConfigureAwait(false);

							var opinionResponse = opinionTask.Result;
							var expandResponse = expandTask.Result;

							// A 404 marks the server as lacking the expand endpoint, so later
							// opinion requests skip the fork; a success marks it as supporting it.
							// Other statuses leave the flags unchanged.
							if (expandResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
							{
								lock (s_compatibility)
								{
									s_compatibility.TryGetValue(BaseAddress, out var c);
									c &= ~Compat.ExplicitExpand;
									s_compatibility[BaseAddress] = c | Compat.NoExplicitExpand;
								}
							}
							else if (expandResponse.IsSuccessStatusCode)
							{
								lock (s_compatibility)
								{
									s_compatibility.TryGetValue(BaseAddress, out var c);
									c &= ~Compat.NoExplicitExpand;
									s_compatibility[BaseAddress] = c | Compat.ExplicitExpand;
								}
							}

							if (!keyTokenInvalidated && (opinionResponse?.StatusCode == System.Net.HttpStatusCode.Unauthorized || expandResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized))
							{
								// The opinion/expand request must be authed with the same apikey, so invalidate against either 401 and try once more
								_tokenCache.SaveToken(property.Username, null);
								keyTokenInvalidated = true;
								goto retry;
							}
							else
							{
								var expand = default(ExpandResponse);
								if (expandResponse.IsSuccessStatusCode) expand = await expandRequest.Validate(expandResponse);

								var responseSuccess = opinionResponse?.IsSuccessStatusCode;

								// The response is built around the opinion message when one was
								// sent, otherwise around the expand message, and its result merges
								// both.
								var restResponse = new RestResponse<TResponse>(async m =>
								{
									GetOpinionResponse getOpinion;
									// A synthetic failure result is used when no opinion call was
									// made, or when expansion succeeded but the opinion call
									// failed; for example, an expand-only request with a good
									// expand result yields IsOpinionFailed true and IsExpandFailed
									// false.
									if (responseSuccess == null || (expand != null && responseSuccess == false))
									{
										getOpinion = new GetOpinionResponse { IsOpinionFailed = true, IsExpandFailed = expand == null };
									}
									else
									{
										getOpinion = await opRequest.Validate(m).ConfigureAwait(false);
										if (getOpinion.IsExpandFailed == null && expand == null) getOpinion.IsExpandFailed = true;
									}

									if (expand != null)
									{
										getOpinion.Expanded = expand.Expanded;
										getOpinion.MemberOf = expand.MemberOf;
										if (getOpinion.IsExpandFailed == null) getOpinion.IsExpandFailed = false;
									}

									return (TResponse)(Object)getOpinion;
								}, opinionResponse ?? expandResponse, true);

								// The expand message is disposed only when it is not the one
								// wrapped by the returned response.
								if (opinionResponse != null) expandResponse.Dispose();

								return restResponse;
							}
						}
						catch
						{
							// Retain the opinion response if an exception occurs during the injected expand processing. This exception can be ignored for the request pipeline
							if (opinionTask.IsCompleted && !opinionTask.IsFaulted && opinionTask.Result != null)
							{
								method = opinionTask.Result;
								if (method.IsSuccessStatusCode) return new RestResponse<TResponse>(validate, method, true);
							}
							else
							{
								throw;
							}
						}

						expandRequest = null;
						expandTask = null;
						opinionTask = null;
					}
				}

				if (method == null) method = await HttpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);

				// The cached token is dropped and the request retried once, forcing
				// AuthenticateAsync to fetch a new token.
				if (!keyTokenInvalidated && method.StatusCode == System.Net.HttpStatusCode.Unauthorized && property != null && _tokenCache != null)
				{
					_tokenCache.SaveToken(property.Username, null);
					keyTokenInvalidated = true;
					goto retry;
				}

				// A 422 on a rewritable body is checked for additional-property errors, and each
				// field the message names maps to a flag that strips it on the next attempt.
				if (method.StatusCode == (System.Net.HttpStatusCode)422 && compatMask)
				{
					try
					{
						if (method.Content.Headers.ContentType?.MediaType?.Contains("json") == true)
						{
							var json = await method.Content.ReadAsStringAsync().ConfigureAwait(false);
							var response = RbpRequestFactory.Json.FromJson<RbpErrorResponse>(json);
							var errors = response?.ValidationErrors?.Errors?.Where(x => x.Code == "OBJECT_ADDITIONAL_PROPERTIES").ToArray();
							if (errors != null)
							{
								var detected = Compat.None;
								foreach (var error in errors)
								{
									if (Regex.IsMatch(error.Message, "\\b(references|parentConversationIndex)\\b")) detected |= Compat.PutMessageAvoidReferences;
									if (Regex.IsMatch(error.Message, "\\b(tags)\\b")) detected |= Compat.PutMessageAvoidTags;
									if (Regex.IsMatch(error.Message, "\\b(sentBy)\\b")) detected |= Compat.PutMessageAvoidSentBy;
									if (Regex.IsMatch(error.Message, "\\b(source)\\b")) detected |= Compat.PutMessageAvoidSource;
									if (Regex.IsMatch(error.Message, "\\b(fromDisplayName|senderDisplayName|isSent)\\b")) detected |= Compat.PutMessageAvoidFromDisplay;
								}

								// The request is retried only when new flags were found; a repeat
								// 422 naming fields that are already stripped is returned as is,
								// which keeps this from looping.
								if ((detected & ~compat) != Compat.None)
								{
									lock (s_compatibility)
									{
										s_compatibility.TryGetValue(BaseAddress, out var c);
										s_compatibility[BaseAddress] = c | detected;
									}

									goto retry;
								}
							}
						}
					}
					catch { }
				}

				return new RestResponse<TResponse>(request.Validate, method, true);
			}
			finally
			{
				request?.Dispose();
			}
		}

		public void SetUserAgent(RbpSoftwareType software, Version version)
		{
			// Without an explicit version, the version of the executing assembly is reported.
			version = version ?? Assembly.GetExecutingAssembly().GetName().Version;

			Factory.UserAgent = new RbpSoftware { Version = version.ToString(), Type = software.ToString() };
		}

		/// <summary>
		/// Stamps the given username on the generated request, which must be an RbpRequest of the
		/// same response type, then sends it and returns the validated result.
		/// </summary>
		public async Task<TResponse> ExecuteAsAsync<TResponse>(string username, Func<RbpRequestFactory, RestRequest<TResponse, IRbpRequest>> requestGenerator, CancellationToken cancellationToken = default) =>
			await (await GetResponseAsync<TResponse>(f =>
			{
				var request = requestGenerator(f);
				if (!(request is RbpRequest<TResponse> v)) throw new InvalidOperationException("Invalid request provided");
				v.Username = username;
				return request;
			}, cancellationToken: cancellationToken).ConfigureAwait(false)).GetResultAsync().ConfigureAwait(false);


		protected async Task<RbpAccessToken> AuthenticateCoreAsync(String requestId, Byte[] esiTicket, String nonce, String userAgentOverride, CancellationToken cancellationToken)
		{
			var auth = new HttpRequestMessage(HttpMethod.Post, new Uri(RbpAuthEndpoint, UriKind.Relative))
			{
				Content = RbpRequestFactory.JsonContent(new TnpTokenRequest
				{
					EsiTicket = Convert.ToBase64String(esiTicket),
					Nonce = nonce
				})
			};

			setUserAgent(auth, userAgentOverride);

			if (requestId != null) auth.Headers.Add("X-Request-ID", requestId);

			var tokenResp = await HttpClient.SendAsync(auth, cancellationToken).ConfigureAwait(false);
			// The capabilities header marks a server whose learned compatibility flags no longer
			// apply, so any recorded flags for it are cleared and relearned.
			var result = await RbpRequestFactory.VerifyAndDecode<TnpAuthToken>(tokenResp);

			if (tokenResp.Headers.TryGetValues("X-Rbp-Capabilities", out var capabilities) && capabilities.Any())
			{
				lock (s_compatibility)
				{
					s_compatibility.Remove(BaseAddress);
				}
			}

			// Token lifetimes are shortened by a buffer that depends on their length: 3600 s
			// becomes 3300 s, 900 s becomes 750 s, 200 s stays 200 s, and 0 or less becomes 1 s.
			var expiry = (result.ExpiryInSeconds > 20 * 60) ? result.ExpiryInSeconds - ExpiryBufferSec :
				(result.ExpiryInSeconds > ExpiryBufferSec) ? result.ExpiryInSeconds - (ExpiryBufferSec >> 1) :
				result.ExpiryInSeconds > 1 ? result.ExpiryInSeconds : 1;
			// The raw token string is wrapped in a protected secret and then zeroized so the plain
			// text does not stay in memory.
			var token = new RbpAccessToken(Secret.FromString(result.TnpToken).Protect(), DateTime.UtcNow.AddSeconds(expiry));
			Secret.Zeroize(result.TnpToken);
			return token;
		}

		/// <summary>
		/// The factory-wide user agent is applied first, and a non-null override replaces it.
		/// </summary>
		private void setUserAgent(HttpRequestMessage req, string userAgentOverride)
		{
			if (Factory.UserAgent != null)
			{
				req.Headers.Remove("User-Agent");
				req.Headers.Add("User-Agent", Factory.UserAgent.Type + "/" + Factory.Normalize(Factory.UserAgent.Version));
			}

			if (userAgentOverride != null)
			{
				req.Headers.Remove("User-Agent");
				req.Headers.Add("User-Agent", userAgentOverride);
			}
		}

		protected override async Task AuthenticateAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			var rbpRequest = request as IRbpRequest;
			if (rbpRequest == null) throw new ArgumentException("Invalid request", nameof(request));

			// The per-request user agent is kept so the auth call, if one is needed, sends the
			// same value.
			var ua = default(String);
			if (rbpRequest.UserAgent != null)
			{
				request.Headers.Remove("User-Agent");
				ua = rbpRequest.UserAgent.Type + "/" + Factory.Normalize(rbpRequest.UserAgent.Version);
				request.Headers.Add("User-Agent", ua);
			}

			var locked = false;
			try
			{
				locked = await _semaphoreSlim.WaitAsync(-1, cancellationToken).ConfigureAwait(false);

				RbpAccessToken token = null;

				// A new token is fetched when there is no cache, the cache has no entry for this
				// user, the entry is null, or it has expired.
				if (_tokenCache?.TryGetToken(rbpRequest.Username, out token) != true || token == null || token.ExpiryUtc < DateTime.UtcNow)
				{
					var esiTokenCache = _tokenCache as IRbpEsiTicketCache;
					// A cached ticket and nonce are reused only if the cache supports tickets and
					// both values are present; otherwise a new nonce is generated, a ticket is
					// requested for it, and the pair is stored.
					if (esiTokenCache == null || !esiTokenCache.TryGetTicket(_serviceName, rbpRequest.Username, out var nonce, out var ticket) || nonce == null || ticket == null)
					{
						nonce = Guid.NewGuid().ToString();
						if (_getTicket != null) ticket = _getTicket(nonce, rbpRequest.Username, _serviceName);
						else ticket = await _getTicketAsync(nonce, rbpRequest.Username, _serviceName, cancellationToken);
						esiTokenCache?.SaveTicket(_serviceName, rbpRequest.Username, nonce, ticket);
					}

					var reqId = request.Headers.TryGetValues("X-Request-ID", out var v) ? v.FirstOrDefault() : null;
					if (reqId != null) reqId += "/auth";

					token = await AuthenticateCoreAsync(reqId, ticket, nonce, ua, cancellationToken).ConfigureAwait(false);
					_tokenCache?.SaveToken(rbpRequest.Username, token);
				}

				using (var raw = token.Token.Copy().Unprotect())
				{
					// The token is sent as Basic credentials whose payload is the base64 of
					// "data:" followed by the token; the unprotected copy is disposed right after
					// use.
					request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"data:{raw.ToUnprotectedString()}")));
				}
			}
			finally
			{
				if (locked) _semaphoreSlim.Release();
			}
		}

		public Task EnsureAuthenticationAsync(CancellationToken cancel) => EnsureAuthenticationAsAsync(null, cancel);
		public async Task EnsureAuthenticationAsAsync(String username, CancellationToken cancel)
		{
			// A throwaway opinion request serves only as the carrier for username and headers; it
			// is authenticated but never sent, which fills the token cache in advance.
			var request = Factory.GetOpinion(new GetOpinionRequest { Context = new[] { "test" } });

			request.Username = username;

			await AuthenticateAsync(request, cancel);
		}
	}
}
