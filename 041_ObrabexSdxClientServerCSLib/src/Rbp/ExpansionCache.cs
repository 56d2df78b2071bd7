/*
 * Keeps an in-memory, case-insensitive cache of expansion results (a Recipient or MemberOfResponse
 * per key, stamped with when it was received), together with tunable periods and a member limit.
 * Instance overrides fall back to static defaults, which are set in code and then optionally
 * replaced from app settings. Policy updates and writes mark the cache dirty. Serialize and
 * Deserialize round-trip the overrides and the fresh entries as line-delimited JSON, so the cache
 * can be saved to disk and reloaded. CreateContext prunes old entries and then hands this cache to
 * a new ExpansionContext.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CommonData.Eval;
using Obrabex.Sdx.Rbp.Client;
using Obrabex.Sdx.Rbp.Client.Models;

namespace Obrabex.Sdx.ClientServer.CSLib.Rbp
{
    // Interface wrapper - for testability & not to break function signatures
    public class ExpansionCache : IExpansionCache
    {
        private readonly object _lock = new object();
        /// <summary>
        /// Set by writes, removals and changed settings; cleared by Clear, Deserialize and, by
        /// default, Serialize, so IsDirty tells whether there is unsaved state.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Null means no override, so the matching property returns the static default.
        /// </summary>
        private int? _maxMembers;
        private TimeSpan? _refreshPeriod;
        private TimeSpan? _stalePeriod;
        private TimeSpan? _errorCachePeriod;

        private static readonly int s_defaultMaxMembers;
        private static readonly TimeSpan s_defaultRefreshPeriod;
        private static readonly TimeSpan s_defaultStalePeriod;
        private static readonly TimeSpan s_defaultErrorCachePeriod;
        private static readonly Regex s_emailRegex;

        public int MaxMembers
        {
            // Each property getter returns the override when one is set, otherwise the static
            // default, so ResetSettings makes them all follow the defaults again.
            get { return _maxMembers ?? s_defaultMaxMembers; }
            set { _maxMembers = value; }
        }
        public TimeSpan RefreshPeriod
        {
            get
            {
                return _refreshPeriod ?? s_defaultRefreshPeriod;
            }
            set
            {
                _refreshPeriod = value;
            }
        }
        public TimeSpan StalePeriod
        {
            get { return _stalePeriod ?? s_defaultStalePeriod; }
            set { _stalePeriod = value; }
        }
        public TimeSpan ErrorCachePeriod
        {
            get { return _errorCachePeriod ?? s_defaultErrorCachePeriod; }
            set { _errorCachePeriod = value; }
        }

        /// <summary>
        /// Returns whatever is stored without checking its age; the received time comes back with
        /// the entry so the age can be judged elsewhere. On a miss the outputs are MinValue and
        /// null.
        /// </summary>
        bool IExpansionCache.TryGet(string key, out DateTime receivedUtc, out object entry)
        {
            ExpansionCacheEntry cacheEntry;
            if (_cache.TryGetValue(key, out cacheEntry))
            {
                receivedUtc = cacheEntry.ReceivedUtc;
                entry = cacheEntry.Entry;
                return true;
            }
            receivedUtc = DateTime.MinValue;
            entry = null;
            return false;
        }
        void IExpansionCache.Set(string key, DateTime receivedUtc, object entry)
        {
            // Overwrites any existing entry for the key, which is matched case-insensitively.
            _cache[key] = new ExpansionCacheEntry(receivedUtc, entry);
            _dirty = true;
        }


        private readonly ConcurrentDictionary<string, ExpansionCacheEntry> _cache = new ConcurrentDictionary<string, ExpansionCacheEntry>(2, 1000, StringComparer.OrdinalIgnoreCase);

        public ExpansionCache()
        {
        }

        static ExpansionCache()
        {
            // Hard-coded defaults come first; each one is replaced only when the matching app
            // setting parses.
            s_defaultMaxMembers = 25;
            s_defaultRefreshPeriod = TimeSpan.FromMinutes(2);
            s_defaultStalePeriod = TimeSpan.FromMinutes(30);
            s_defaultErrorCachePeriod = TimeSpan.FromSeconds(30);
            s_emailRegex = new Regex(@"^[-'`\w_%&={}+#]+(\.[-'`\w_%&={}+#/]+)*@([a-zA-Z0-9][a-zA-Z0-9\-]*\.)+[a-zA-Z0-9-]{2,}$", RegexOptions.Compiled);

            // Some defaults via app.config
            NameValueCollection appSettings = ConfigurationManager.AppSettings;
            TimeSpan ts;
            if (ParseHelper.TryParseTimeSpan(appSettings["DEM.Expansion.RefreshPeriod"], out ts)) s_defaultRefreshPeriod = ts;
            if (ParseHelper.TryParseTimeSpan(appSettings["DEM.Expansion.StalePeriod"], out ts)) s_defaultStalePeriod = ts;
            if (ParseHelper.TryParseTimeSpan(appSettings["DEM.Expansion.ErrorCachePeriod"], out ts)) s_defaultErrorCachePeriod = ts;
            int i;
            // A negative member count is ignored; the TimeSpan settings get no range check here.
            if (ParseHelper.TryParseInt(appSettings["DEM.Expansion.MaxMembers"], out i) && i >= 0) s_defaultMaxMembers = i;
        }

        public static bool IsEmailAddress(string s)
        {
            // Regex from http://html5pattern.com/Misc - shouldn't slow us down
            if (string.IsNullOrEmpty(s))
                return false;
            // Arbitrary maximum allows us to early guard against some of the more catastrophic 
            // regular expression running times
            if (s.Length > 300)
                return false;
            // Trimming happens after the length check, so the 300-character limit counts
            // surrounding whitespace.
            s = s?.Trim();
            return s_emailRegex.IsMatch(s);
        }

        public void ApplySettingsFromPolicy(ThreatProtection policy)
        {
            if (policy == null)
                return;
            // The lock serialises concurrent policy updates; other members do not take it.
            lock (_lock)
            {
                // Dont mark dirty or invalidte cached entities if nothing really changes
                if (policy.ExpansionRefreshPeriod != null && policy.ExpansionRefreshPeriod > TimeSpan.Zero && policy.ExpansionRefreshPeriod != RefreshPeriod)
                {
                    RefreshPeriod = policy.ExpansionRefreshPeriod.Value;
                    _dirty = true;
                }
                if (policy.ExpansionStalePeriod != null && policy.ExpansionStalePeriod > TimeSpan.Zero && policy.ExpansionStalePeriod != StalePeriod)
                {
                    StalePeriod = policy.ExpansionStalePeriod.Value;
                    _dirty = true;
                }
                if (policy.ExpansionErrorPeriod != null && policy.ExpansionErrorPeriod > TimeSpan.Zero && policy.ExpansionErrorPeriod != ErrorCachePeriod)
                {
                    ErrorCachePeriod = policy.ExpansionErrorPeriod.Value;
                    _dirty = true;
                }
            }
        }
        public int Count { get { return _cache.Count; } }
        public bool IsEmpty { get { return _cache.IsEmpty; } }
        public void Clear()
        {
            _cache.Clear();
            // With no entries left there is nothing to persist, so the flag is reset too.
            _dirty = false;
        }
        public void ResetSettings()
        {
            // Drops only the overrides; cached entries and the dirty flag stay as they are.
            _errorCachePeriod = null;
            _maxMembers = null;
            _refreshPeriod = null;
            _stalePeriod = null;
        }
        public int RemoveReceivedBefore(DateTime cutoff)
        {
            int removed = 0;
            // ToList snapshots the matching pairs so entries can be removed while looping over the
            // concurrent dictionary.
            foreach (KeyValuePair<string, ExpansionCacheEntry> ce in _cache.Where(ce => ce.Value.ReceivedUtc < cutoff).ToList())
            {
                ExpansionCacheEntry entry;
                if (_cache.TryRemove(ce.Key, out entry))
                {
                    _dirty = true;
                    // An entry written again after the snapshot may now be newer than the cutoff;
                    // in that case it is re-added and not counted.
                    if (entry.ReceivedUtc > cutoff)
                        _cache.TryAdd(ce.Key, entry); // put back, race condition because we used out older data
                    else
                        removed++;
                }
            }
            return removed;
        }
        public ExpansionContext CreateContext(IEnumerable<Recipient> recipients, DEMPolicy demPolicy,
            string fromAddress, string senderAddress)
        {
            // The cutoff is twice the stale period back from now: with the 30-minute default,
            // entries received more than 60 minutes ago are removed.
            DateTime staleCutoff = DateTime.UtcNow.Subtract(StalePeriod.Add(StalePeriod));
            // Clean things up from previous context creations - our Cache object is global (shared) with multiple customers,
            // however it is disk-backed so we want to clean up memory footprint from stale entities or else we'll never have
            // a chance to reload fresh data.
            RemoveReceivedBefore(staleCutoff);
            // The argument checks come after pruning, so even a call that throws still prunes.
            if (recipients == null) throw new ArgumentNullException("recipients");
            if (demPolicy == null) throw new ArgumentNullException("demPolicy");
            return new ExpansionContext(recipients, demPolicy, fromAddress, senderAddress, this);
        }


        public bool IsDirty { get { return _dirty; } }
        private class SerializationEntry
        {
            public string K;
            public DateTime T; // last received
            public Recipient R;
            public MemberOfResponse M;
        }
        private class SerializationModel
        {
            /// <summary>
            /// Deserialize rejects any header whose Magic differs from this value.
            /// </summary>
            public const string CurrentMagic = "ECV2";
            public string Magic;
            public string Key;
            public int? MaxMembers;
            /// <summary>
            /// Periods are stored as whole milliseconds; null means no override was set.
            /// </summary>
            public long? RefreshPeriod;
            public long? StalePeriod;
            public long? ErrorCachePeriod;
        }
        public void Serialize(string key, TextWriter writer, bool clearDirty = true)
        {
            // The first line is the header, holding only the overrides, not the effective
            // defaults, plus the caller's key.
            SerializationModel smc = new SerializationModel { Magic = SerializationModel.CurrentMagic };
            smc.StalePeriod = (long?)(int?)_stalePeriod?.TotalMilliseconds;
            smc.ErrorCachePeriod = (long?)(int?)_errorCachePeriod?.TotalMilliseconds;
            smc.RefreshPeriod = (long?)(int?)_refreshPeriod?.TotalMilliseconds;
            smc.MaxMembers = _maxMembers;
            smc.Key = key;
            writer.WriteLine(RbpRequestFactory.Json.ToJson(smc));
            // This uses one stale period, not the doubled one used by CreateContext, so entries
            // between one and two periods old stay in memory but are not written.
            DateTime staleCutoff = DateTime.UtcNow.Subtract(StalePeriod);
            foreach (KeyValuePair<string, ExpansionCacheEntry> p in _cache)
            {
                // Filter stale data
                if (p.Value.Entry != null && p.Value.ReceivedUtc > staleCutoff)
                {
                    // Exactly one of M or R is filled when Entry is one of those types; any other
                    // type writes both as null and comes back as a null entry when read.
                    SerializationEntry s = new SerializationEntry { K = p.Key, T = p.Value.ReceivedUtc, M = p.Value.Entry as MemberOfResponse, R = p.Value.Entry as Recipient };
                    writer.WriteLine(RbpRequestFactory.Json.ToJson(s));
                }
            }
            if (clearDirty)
                _dirty = false;
        }
        public bool Deserialize(string key, TextReader reader)
        {
            string l1 = reader?.ReadLine();
            // A null reader or empty input returns false and leaves the cache and settings
            // untouched, as do a wrong magic or a key mismatch.
            if (l1 == null)
                return false;
            SerializationModel sm = RbpRequestFactory.Json.FromJson<SerializationModel>(l1);
            if (sm == null || sm?.Magic != SerializationModel.CurrentMagic || sm.Key != key)
                return false;
            // A missing, zero or negative value clears the override. A stored MaxMembers of 0
            // likewise reverts to the default.
            _stalePeriod = sm.StalePeriod > 0 ? TimeSpan.FromMilliseconds(sm.StalePeriod.Value) : (TimeSpan?)null;
            _errorCachePeriod = sm.ErrorCachePeriod > 0 ? TimeSpan.FromMilliseconds(sm.ErrorCachePeriod.Value) : (TimeSpan?)null;
            _refreshPeriod = sm.RefreshPeriod > 0 ? TimeSpan.FromMilliseconds(sm.RefreshPeriod.Value) : (TimeSpan?)null;
            _maxMembers = sm.MaxMembers > 0 ? sm.MaxMembers : (int?)null;
            // The staleness cutoff uses the stale period just restored from the header.
            DateTime staleCutoff = DateTime.UtcNow.Subtract(StalePeriod);
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // Record(s)
                if (!line.StartsWith("{")) break;
                SerializationEntry record = RbpRequestFactory.Json.FromJson<SerializationEntry>(line);
                // Filter stale data
                if (record.T > staleCutoff)
                    _cache[record.K] = new ExpansionCacheEntry(record.T, (object)record.M ?? record.R);
            }
            // The in-memory state now matches what was read, so it is not marked for saving.
            _dirty = false;
            return true;
        }

        /// <summary>
        /// An immutable pair of value and receive time, replaced as a whole on update and never
        /// changed in place.
        /// </summary>
        private struct ExpansionCacheEntry
        {
            public readonly object Entry; // Either a response (MemberOf or SdxToken) or an exception (MemberOf)
            public readonly DateTime ReceivedUtc;
            public ExpansionCacheEntry(DateTime receivedUtc, object entry)
            {
                Entry = entry;
                ReceivedUtc = receivedUtc;
            }
        }
    }
}
