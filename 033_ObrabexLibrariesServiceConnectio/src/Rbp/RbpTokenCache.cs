/*
 * Caches RBP access tokens per user name in a MemoryCache. Each entry expires at the token's own
 * ExpiryUtc. Every operation holds one lock, and ClearCache replaces the whole MemoryCache.
 * SaveToken with a null token empties the cache, and the cache is cleared from outside when the
 * client factory builds a new client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.ServiceConnections.Logging;
using Obrabex.Sdx.Rbp.Client;

namespace Obrabex.Libraries.ServiceConnections.Rbp;

internal sealed class RbpTokenCache : Dictionary<string, RbpAccessToken>, IRbpTokenCache, IClearableCache
{
    private readonly object _lock = new();
    /// <summary>
    /// Not readonly, because ClearCache swaps in a fresh instance, and every read of it is done
    /// under the lock.
    /// </summary>
    private MemoryCache _cache;
    private readonly string _cacheName;
    private readonly ITraceSource<ConnectionEventIds> _tracer;

    public RbpTokenCache(string cacheName, ITraceSource<ConnectionEventIds> tracer)
    {
        _cacheName = cacheName;
        _tracer = tracer;
        _cache = new MemoryCache(_cacheName);
    }
    public bool TryGetToken(string userName, out RbpAccessToken token)
    {
        lock (_lock)
        {
            // With our cache, users are expected to call `SaveToken` before `TryGetToken`
            // This then ensures that if we have a cache miss that the token was removed
            // because it expired
            if (_cache.Get(userName ?? string.Empty) is RbpAccessToken cachedToken)
            {
                token = cachedToken;
                return true;
            }

            token = null;
            return false;
        }
    }

    public void SaveToken(string userName, RbpAccessToken token)
    {
        lock (_lock)
        {
            if (token is not null)
            {
                // MemoryCache.Add does not overwrite: if an entry with this key already exists,
                // the existing token stays until it expires.
                _cache.Add(userName ?? string.Empty, token, GetPolicy(token.ExpiryUtc));
            }
            else if (_cache.Any())
            {
                // C# locks are re-entrant, so calling ClearCache while this method already holds
                // _lock does not deadlock.
                ClearCache();
                _tracer.Trace(ConnectionEventIds.ReceivedNullRbpToken);
            }
        }
    }

    private CacheItemPolicy GetPolicy(DateTime expiry) =>
        new()
        {
            AbsoluteExpiration = expiry
        };

    public void ClearCache()
    {
        lock (_lock)
        {
            // The old cache is disposed and replaced with a new one under the same name, which
            // drops all entries at once.
            _cache?.Dispose();
            _cache = new MemoryCache(_cacheName);
        }
    }
}
