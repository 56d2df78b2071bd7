/*
 * Each factory method pairs an HTTP method and a relative ApiUri with a body and wraps them in an
 * RbpRequest<T>. That request also carries the current UserAgent and a decoder for the response.
 * Every JSON body and every decoded answer goes through the nested Json settings, so requests and
 * replies share one format. UserAgent is read when a request is created, so it must be set before
 * the factory methods are called.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using Obrabex.Common.RestClient;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Sdx.Rbp.Client
{
    /// <summary>
    /// Builds the RBP API requests; each one decodes its answer with VerifyAndDecode.
    /// </summary>
    public class RbpRequestFactory : RestRequestFactoryBase
    {
        private static readonly ApiUri OpinionUri = new ApiUri("opinion");
        private static readonly ApiUri ExpandUri = new ApiUri("opinion/expand");
        private static readonly ApiUri MessagesUri = new ApiUri("messages");
        private static readonly ApiUri EventsUri = new ApiUri("events");

        public RbpSoftware UserAgent { get; set; }

        /// <summary>
        /// Makes a version usable as a User-Agent product version: characters outside a header token are dropped.
        /// </summary>
        public string Normalize(string version)
        {
            // Every character other than letters, digits, '.', '-', '_' and '+' is removed; for
            // example "1.2 (beta)" becomes "1.2beta", while null or "()" becomes "0", so the
            // result is never empty.
            var normalized = Regex.Replace(version ?? string.Empty, @"[^A-Za-z0-9.\-_+]", "");
            return normalized.Length == 0 ? "0" : normalized;
        }

        public RbpRequest<GetOpinionResponse> GetOpinion(GetOpinionRequest request) =>
            Create<GetOpinionResponse>(HttpMethod.Post, OpinionUri, JsonContent(request));

        public RbpRequest<ExpandResponse> ExpandRecipients(ExpandRequest request) =>
            Create<ExpandResponse>(HttpMethod.Post, ExpandUri, JsonContent(request));

        /// <summary>
        /// The whole array is sent as one JSON array body.
        /// </summary>
        public RbpRequest<PutMessageResponse> PutMessage(PutMessageInformation[] messages) =>
            Create<PutMessageResponse>(HttpMethod.Put, MessagesUri, JsonContent(messages));

        /// <summary>
        /// A DELETE carries the single message it removes.
        /// </summary>
        public RbpRequest<PutMessageResponse> DeleteMessage(PutMessageInformation message) =>
            Create<PutMessageResponse>(HttpMethod.Delete, MessagesUri, JsonContent(message));

        public RbpRequest<UploadEventsResponse> UploadEvents(Stream events)
        {
            // The stream is sent unchanged rather than through Json, but it is still labelled
            // application/json.
            var content = new StreamContent(events);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
            return Create<UploadEventsResponse>(HttpMethod.Post, EventsUri, content);
        }

        public RbpRequest<AcquireIngestStateResponse> AcquireIngestState(string mailbox, AcquireIngestStateRequest request) =>
            Create<AcquireIngestStateResponse>(HttpMethod.Post, IngestUri("acquire", mailbox), JsonContent(request));

        public RbpRequest<UpdateIngestStateResponse> UpdateIngestState(string mailbox, UpdateIngestStateRequest request) =>
            Create<UpdateIngestStateResponse>(HttpMethod.Post, IngestUri("update", mailbox), JsonContent(request));

        /// <summary>
        /// The mailbox is escaped as a query value; for example action "acquire" with mailbox "a b"
        /// gives "ingest/state/acquire?mailbox=a%20b", and a null mailbox leaves out the query.
        /// </summary>
        private static ApiUri IngestUri(string action, string mailbox) =>
            new ApiUri("ingest/state/" + action + (mailbox == null ? "" : "?mailbox=" + Uri.EscapeDataString(mailbox)));

        /// <summary>
        /// Content is set through the object initializer after the constructor has received the
        /// user agent, method, URI and decoder.
        /// </summary>
        private RbpRequest<T> Create<T>(HttpMethod method, ApiUri uri, HttpContent content) =>
            new RbpRequest<T>(UserAgent, method, uri, VerifyAndDecode<T>) { Content = content };

        public static HttpContent JsonContent(object value) =>
            new StringContent(Json.ToJson(value), Encoding.UTF8, "application/json");

        /// <summary>
        /// Decodes a successful answer; any other status throws an RbpException with the server's error body when it sent one.
        /// </summary>
        public static async Task<T> VerifyAndDecode<T>(HttpResponseMessage response)
        {
            if (response == null) throw new ArgumentNullException(nameof(response));

            // The body is read before the status check so that an error body can be parsed as
            // well.
            var body = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                var error = default(RbpErrorResponse);
                // The body is parsed only when its media type contains "json"; if parsing fails,
                // error stays null, so the status is still reported.
                if (!string.IsNullOrEmpty(body) && response.Content.Headers.ContentType?.MediaType?.Contains("json") == true)
                {
                    try { error = Json.FromJson<RbpErrorResponse>(body); }
                    catch (JsonException) { }
                }

                // The status code, reason phrase and headers are always included; error may be
                // null.
                throw new RbpException(response.StatusCode, response.ReasonPhrase, response.Headers, error);
            }

            // An empty or missing body on success yields default(T), which is null for class
            // types.
            return string.IsNullOrEmpty(body) ? default(T) : Json.FromJson<T>(body);
        }

        /// <summary>
        /// The wire format: camelCase names, nulls left out, enums by name.
        /// </summary>
        public static class Json
        {
            /// <summary>
            /// camelCase names, omitted null members and enums written by name apply both when
            /// serialising and when deserialising.
            /// </summary>
            private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
            {
                ContractResolver = new DefaultContractResolver { NamingStrategy = new CamelCaseNamingStrategy() },
                NullValueHandling = NullValueHandling.Ignore,
                Converters = { new StringEnumConverter() }
            };

            public static string ToJson(object value) => JsonConvert.SerializeObject(value, Settings);

            public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);

            /// <summary>
            /// The copy is a full round trip, so it keeps only what these settings write; for
            /// example, null members are omitted and come back at their defaults.
            /// </summary>
            public static T CloneViaJson<T>(T value) => FromJson<T>(ToJson(value));
        }
    }
}
