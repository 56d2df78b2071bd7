/*
 * Downloads XML reference documents over HTTP or HTTPS, parses them and caches them at two levels.
 * Each ReferenceDocumentCache instance maps an absolute Uri to its parsed ReferenceDoc. The
 * process-wide StaticCache maps the URI plus the raw hint string to either the downloaded bytes or
 * a captured exception, and each kind expires after its own lifetime. DownloadReference checks the
 * instance map, then the static cache, and only on a miss calls readRequest, which sends the
 * request, judges staleness from the response headers and stores the body in the static cache.
 */
using System;
using System.Reflection;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Diagnostics;
using System.Threading;
using System.Xml;
using System.IO;
using System.Net;
using Obrabex.Sdx.ClientServer.CommonData.Eval;
using Obrabex.Common.Crypto.Streams;
using System.Net.Cache;
using System.Xml.Serialization;
using System.Net.Http;
using System.Net.Sockets;
using Obrabex.Common.Util;
using System.Configuration;
using System.Globalization;
using System.Runtime.ExceptionServices;

namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies
{
    public class ReferenceDocumentCache
    {
        /// <summary>
        /// Shared by all instances; the defaults are two minutes for downloaded data and 30 seconds
        /// for remembered failures, and app settings can override both.
        /// </summary>
        private static StaticCache s_cache = new StaticCache(TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(0.5));

        /// <summary>
        /// A null value marks a URI that was already attempted; later lookups for it return null
        /// without another download.
        /// </summary>
        private readonly Dictionary<Uri, ReferenceDoc> _documentCache = new Dictionary<Uri, ReferenceDoc>();

        public ReferenceDoc DownloadReference(
            string location,
            string hintValue,
            Stopwatch timer,
            int defaultTimeout,
            CancellationToken cancel)
        {
            ReferenceDoc result = null;
            // A location that is not an absolute URI, or that is already in the map, skips all
            // work and returns the mapped value or null.
            if (Uri.TryCreate(location, UriKind.Absolute, out var uri) && !_documentCache.TryGetValue(uri, out result))
            {
                // The placeholder is set before any network or parse work, so a failed or non-HTTP
                // attempt, or a nested request for the same URI, yields null afterwards on this
                // instance.
                _documentCache[uri] = null;
                if (uri.Scheme == "https" || uri.Scheme == "http")
                {
                    var hint = ParseHelper.ParseHint(hintValue).ToLookup(x => x.Key, x => x.Value);
                    var resumeTimer = false;
                    var rememberedFailure = false;
                    // The raw hint is part of the key, so the same URL fetched with different
                    // hints is cached separately.
                    var cacheKey = uri.AbsoluteUri + "|" + hintValue;
                    try
                    {
                        var cacheLevel = hint["cache"].FirstOrDefault();
                        // cache=disable bypasses the static cache and sends NoCacheNoStore; any
                        // other cache value is parsed as a RequestCacheLevel name, with Default as
                        // the fallback.
                        bool hintDisablesCache = string.Equals("disable", cacheLevel, StringComparison.OrdinalIgnoreCase);

                        RequestCacheLevel cacheLevelEnum = hintDisablesCache
                            ? RequestCacheLevel.NoCacheNoStore
                            : ParseHelper.ParseEnum(cacheLevel, RequestCacheLevel.Default);
                        bool isStale = false;
                        MemoryBlockStream stream;
                        // This is set before TryGet so that a remembered exception rethrown from
                        // there is not stored again by the catch below, which would restart its
                        // lifetime. It is cleared right after a miss so that new download failures
                        // get stored.
                        rememberedFailure = !hintDisablesCache;
                        if (hintDisablesCache || !s_cache.TryGet(cacheKey, out stream))
                        {
                            rememberedFailure = false;

                            // With stopTimer=true the caller's stopwatch is paused during the
                            // download, and finally restarts it only if it had been running.
                            if (timer != null && ParseHelper.ParseBool(hint["stopTimer"].FirstOrDefault(), false))
                            {
                                resumeTimer = timer.IsRunning; timer.Stop();
                            }
                            try
                            {
                                stream = readRequest(cacheKey, uri, defaultTimeout, cacheLevelEnum, hint, out isStale);
                                // A stale response under CacheIfAvailable or Default triggers one
                                // revalidation request; if that request throws, the stream from
                                // the first read is kept.
                                if (isStale && (cacheLevelEnum == RequestCacheLevel.CacheIfAvailable || cacheLevelEnum == RequestCacheLevel.Default))
                                {
                                    try
                                    {
                                        stream = readRequest(cacheKey, uri, defaultTimeout, RequestCacheLevel.Revalidate, hint, out isStale);
                                    }
                                    catch { }
                                }
                            }
                            catch (Exception e) when (
                                    (cacheLevelEnum == RequestCacheLevel.Revalidate || cacheLevelEnum == RequestCacheLevel.Default)
                                    && (e is TimeoutException || e is SocketException || e is WebException || e is HttpRequestException))
                            {
                                // For network-type failures the code tries a cache-only read. The
                                // error is swallowed only when that read succeeds and reports its
                                // copy as stale, and that copy is then used. In every other case
                                // the original exception is rethrown with its stack.
                                var valid = true;
                                try
                                {
                                    stream = readRequest(cacheKey, uri, defaultTimeout, RequestCacheLevel.CacheOnly, hint, out isStale);
                                    if (isStale)
                                    {
                                        valid = false;
                                    }
                                }
                                catch
                                {
                                    stream = null;
                                }
                                if (valid)
                                {
                                    throw;
                                }
                            }
                        }

                        // From here on, a stream taken from the static cache also counts: if its
                        // bytes fail to parse, the exception replaces the cached data entry under
                        // this key.
                        rememberedFailure = false;

                        // DTDs are processed, but with no resolver nothing external is loaded; the
                        // loaded nodes keep their line info.
                        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null };
                        XDocument doc;
                        using (var reader = XmlReader.Create(stream, settings))
                        {
                            doc = XDocument.Load(reader, LoadOptions.PreserveWhitespace | LoadOptions.SetLineInfo);
                        }

                        if (doc.Root == null)
                        {
                            throw new FormatException("Unexpected XML format");
                        }

                        // Only a successful parse replaces the null placeholder; a static cache
                        // hit always records isStale as false.
                        _documentCache[uri] = result = new ReferenceDoc(doc, isStale);
                    }
                    catch (Exception e)
                    {
                        // Any new failure, including XML parse errors, is recorded under the same key
                        // so later callers get the same exception for the failure lifetime.
                        if (!rememberedFailure)
                        {
                            s_cache.Put(cacheKey, ExceptionDispatchInfo.Capture(e));
                        }
                        throw;
                    }
                    finally
                    {
                        if (resumeTimer)
                        {
                            timer.Start();
                        }
                    }
                }
                else
                {
                    // The null placeholder stays, so a repeat call for this URI on the same
                    // instance returns null instead of throwing.
                    throw new InvalidOperationException("Forbidden URI scheme:" + uri.Scheme);
                }
            }

            return result;
        }

        /// <summary>
        /// Sends one GET configured from the hints, sets isStale from the response headers, and
        /// stores the whole body in the static cache under cacheKey before returning it.
        /// </summary>
        private static MemoryBlockStream readRequest(string cacheKey, Uri uri, int defaultTimeout, RequestCacheLevel cacheLevel, ILookup<string, string> hint, out bool isStale)
        {
            isStale = false;
            var request = WebRequest.CreateHttp(uri);
            request.Method = "GET";
            // The timeout is in milliseconds, as HttpWebRequest.Timeout takes it.
            request.Timeout = ParseHelper.ParseInt(hint["timeout"].FirstOrDefault(), defaultTimeout);
            request.UserAgent = hint["userAgent"].FirstOrDefault() ?? $"Obrabex Client {Assembly.GetExecutingAssembly().GetName().Version}; Engine: {DEMEvaluationContext.EngineVersion}";
            request.CachePolicy = new RequestCachePolicy(cacheLevel);
            request.UseDefaultCredentials = ParseHelper.ParseBool(hint["defaultCredentials"].FirstOrDefault(), false);
            request.AllowAutoRedirect = ParseHelper.ParseBool(hint["redirect"].FirstOrDefault(), true);

            string header = hint["header"].FirstOrDefault();
            // Only the first header hint is used, written as a single 'Name: value' line; a header
            // whose trimmed text starts with Metadata, in any case, is not sent.
            if (!string.IsNullOrEmpty(header) && !header.Trim().StartsWith("Metadata", StringComparison.OrdinalIgnoreCase))
            {
                request.Headers.Add(header);
            }

            using (var response = request.GetResponse())
            {
                // An HTTP Warning with code 110 marks the response as stale.
                if (response.Headers.GetValues("Warning")?.Any(x => x.StartsWith("110 ")) == true)
                {
                    isStale = true;
                }

                var cacheControls = response.Headers.GetValues("Cache-Control");
                if (cacheControls != null)
                {
                    foreach (var control in cacheControls)
                    {
                        foreach (var entry in control.Split(',').Select(x => x.Trim()))
                        {

                            // For a Cache-Control max-stale=N entry, the response is stale once
                            // its Date header is more than N seconds old. For example, a Date 90
                            // seconds ago with max-stale=60 gives stale. This assignment can also
                            // clear the flag set by the Warning check, and a missing or unparsable
                            // Date leaves the flag unchanged.
                            if (entry.StartsWith("max-stale=", StringComparison.OrdinalIgnoreCase))
                            {
                                if (int.TryParse(entry.Split('=').Last(), out int seconds))
                                {
                                    if (DateTime.TryParse(response.Headers["date"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date))
                                    {
                                        var headerDate = date.ToUniversalTime();
                                        isStale = (headerDate.AddSeconds(seconds) < DateTime.UtcNow);
                                    }
                                }
                            }
                        }
                    }
                }


                // The max-stale hint, or maxstale when that is absent, applies the same age test
                // from the client side. The Int32.MaxValue default and negative values turn the
                // test off, and it can only set the flag.
                var maxStale = ParseHelper.ParseInt(hint["max-stale"].FirstOrDefault() ?? hint["maxstale"].FirstOrDefault(), Int32.MaxValue);
                if (!isStale && maxStale < Int32.MaxValue && maxStale >= 0 && DateTime.TryParse(response.Headers["date"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var date2))
                {
                    var headerDate = date2.ToUniversalTime();
                    if (headerDate.AddSeconds(maxStale) < DateTime.UtcNow)
                    {
                        isStale = true;
                    }
                }

                using (var stream = response.GetResponseStream())
                {
                    // The body is copied fully into memory and rewound, and that same stream is
                    // both cached and returned; a null response stream leaves it empty.
                    MemoryBlockStream stream2 = new MemoryBlockStream();
                    stream?.CopyTo(stream2);
                    stream2.Position = 0;
                    s_cache.Put(cacheKey, stream2);
                    return stream2;
                }

            }
        }

        /// <summary>
        /// Only this instance's documents and placeholders are dropped; the static cache keeps its
        /// entries.
        /// </summary>
        public void Clear()
        {
            _documentCache.Clear();
        }

        /// <summary>
        /// All shared entries are dropped; app settings, when present, still override the lifetimes
        /// passed here.
        /// </summary>
        public static void ResetStaticCache(TimeSpan clearSuccess, TimeSpan clearFail)
        {
            s_cache = new StaticCache(clearSuccess, clearFail);
        }

        /// <summary>
        /// All public members lock the entry dictionary, and TryGet and both Put overloads first
        /// remove expired entries.
        /// </summary>
        private class StaticCache
        {
            private readonly Dictionary<string, CacheEntry> _entries = new Dictionary<string, CacheEntry>();
            private readonly TimeSpan _cacheSuccess;
            private readonly TimeSpan _cacheFail;
            public StaticCache(TimeSpan cacheSuccess, TimeSpan cacheFail)
            {
                _cacheSuccess = cacheSuccess;
                _cacheFail = cacheFail;

                // Values are read with TimeSpan.TryParse, so 00:05:00 means five minutes; a
                // missing or unparsable setting keeps the constructor argument.
                if (TimeSpan.TryParse(ConfigurationManager.AppSettings["DEM.IncludeCacheSuccess"], out var time))
                {
                    _cacheSuccess = time;
                }

                if (TimeSpan.TryParse(ConfigurationManager.AppSettings["DEM.IncludeCacheFail"], out time))
                {
                    _cacheFail = time;
                }
            }

            /// <summary>
            /// A remembered exception is rethrown with its original stack instead of returning. A
            /// data hit returns Fork() of the stored stream, rewound to 0, rather than the stored
            /// stream itself.
            /// </summary>
            public bool TryGet(string key, out MemoryBlockStream data)
            {
                lock (_entries)
                {
                    cleanup();
                    if (_entries.TryGetValue(key, out var value))
                    {
                        if (value.Exception != null)
                        {
                            value.Exception.Throw();
                        }

                        data = value.Data?.Fork();
                        if (data != null)
                        {
                            data.Position = 0;
                        }
                        return true;
                    }
                }

                data = null;
                return false;
            }

            public void Put(string key, MemoryBlockStream data)
            {
                lock (_entries)
                {
                    cleanup();
                    // Any existing entry under the key is replaced, which restarts its age.
                    _entries[key] = new CacheEntry(data);
                }
            }

            private class CacheEntry
            {
                public readonly ExceptionDispatchInfo Exception;
                public readonly MemoryBlockStream Data;
                /// <summary>
                /// The stopwatch starts at construction, so its Elapsed is the entry's age as
                /// cleanup sees it.
                /// </summary>
                public readonly Stopwatch Updated = Stopwatch.StartNew();

                public CacheEntry(MemoryBlockStream d)
                {
                    Data = d;
                }

                public CacheEntry(ExceptionDispatchInfo d)
                {
                    Exception = d;
                }
            }

            private void cleanup()
            {
                // Entries without data, meaning remembered failures, expire after _cacheFail; the
                // rest expire after _cacheSuccess. With the defaults, a 40-second-old failure is
                // removed while a 40-second-old download stays. Keys are copied with ToList first
                // because removing entries while enumerating the dictionary would throw.
                foreach (var key in _entries.Where(x => x.Value.Updated.Elapsed > ((x.Value.Data == null) ? _cacheFail : _cacheSuccess)).Select(x => x.Key).ToList())
                {
                    _entries.Remove(key);
                }
            }

            public void Clear()
            {
                lock (_entries)
                {
                    _entries.Clear();
                }
            }

            public void Put(string key, ExceptionDispatchInfo exceptionDispatchInfo)
            {
                lock (_entries)
                {
                    cleanup();
                    _entries[key] = new CacheEntry(exceptionDispatchInfo);
                }
            }
        }
    }

}
