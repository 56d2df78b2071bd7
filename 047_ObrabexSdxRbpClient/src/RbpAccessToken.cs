/*
 * Holds an access token secret and its expiry time, both read-only; the constructor converts the
 * expiry to UTC.
 */
using Obrabex.Common.Crypto;
using System;

namespace Obrabex.Sdx.Rbp.Client {
    [Serializable]
    public class RbpAccessToken {
        public readonly Secret Token;
        public readonly DateTime ExpiryUtc;

        public RbpAccessToken(Secret token, DateTime expiryUtc) {
            Token = token.Copy();
            ExpiryUtc = expiryUtc.ToUniversalTime();
        }
    }
}
