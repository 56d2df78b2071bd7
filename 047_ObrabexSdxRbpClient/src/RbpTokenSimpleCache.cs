/*
 * Caches access tokens by user name in a dictionary that matches names case-insensitively by
 * ordinal comparison unless another comparer is given; a null name is stored and looked up under
 * the empty-string key.
 */
using System;
using System.Collections.Generic;

namespace Obrabex.Sdx.Rbp.Client {
    public class RbpTokenSimpleCache : Dictionary<string, RbpAccessToken>, IRbpTokenCache {
        public RbpTokenSimpleCache(int capacity = 10, IEqualityComparer<string> comparer = null)
            : base(capacity, comparer ?? StringComparer.OrdinalIgnoreCase) {
        }

        public bool TryGetToken(string userName, out RbpAccessToken token) {
            return TryGetValue(userName ?? string.Empty, out token);
        }

        public void SaveToken(string userName, RbpAccessToken token) {
            // The indexer replaces any token already saved under an equal name.
            this[userName ?? string.Empty] = token;
        }
    }
}
