/*
 * Stores access tokens by user name in the process-wide default MemoryCache, and each entry drops
 * out at its own token's ExpiryUtc.
 */
namespace Obrabex.Sdx.Office.Outlook.RiskBasedProtection
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Caching;
    using Obrabex.Sdx.Rbp.Client;

    internal sealed class RbpTokenCache : Dictionary<string, RbpAccessToken>, IRbpTokenCache
    {
        private readonly MemoryCache _cache;

        public RbpTokenCache()
        {
            _cache = MemoryCache.Default;
        }

        public bool TryGetToken(string userName, out RbpAccessToken token)
        {
            // The type pattern treats a missing or expired entry, or any other value under the
            // same key in the shared cache, as not found.
            if (_cache.Get(userName) is RbpAccessToken foundToken)
            {
                token = foundToken;
                return true;
            }

            token = null;
            return false;
        }

        public void SaveToken(string userName, RbpAccessToken token)
        {
            // MemoryCache.Add keeps an existing entry and returns false, so saving again for the
            // same user leaves the older token in place.
            _cache.Add(userName, token, GetPolicy(token.ExpiryUtc));
        }

        private CacheItemPolicy GetPolicy(DateTime expiry)
        {
            return new CacheItemPolicy
            {
                AbsoluteExpiration = expiry
            };
        }
    }
}
