using System;

namespace Obrabex.Common.Crypto
{
    /// <summary>
    /// Scope (per thread) in which keys sent to the server are encrypted with a context key
    /// (aesEncrypt). Without a context key they are sent as plain bytes.
    /// </summary>
    public sealed class SecretSerializerXmlContext : IDisposable
    {
        [ThreadStatic]
        private static SecretSerializerXmlContext s_current;

        private readonly SecretSerializerXmlContext _previous;
        private readonly Secret _contextKey;
        private readonly bool _ownsKey;
        private bool _disposed;

        public SecretSerializerXmlContext(Secret contextKey, bool ownsKey)
        {
            _contextKey = contextKey;
            _ownsKey = ownsKey;
            _previous = s_current;
            s_current = this;
        }

        /// <summary>True while a context with a key is active on this thread.</summary>
        public static bool InContext => s_current?._contextKey != null;

        /// <summary>The key bytes to send: wrapped with the context key when in context, else plain.
        /// <paramref name="protection"/> is the protection of the working copy while it is held.</summary>
        public static byte[] ToBinary(SecretSerializerProtected key, SecretProtection protection)
        {
            if (key?.Secret == null)
                return null;
            using (var copy = key.Secret.Copy().Protect(protection))
            {
                copy.Unprotect();
                if (InContext)
                    copy.Protect(SecretProtection.aesEncrypt, s_current._contextKey);
                return copy.ToArray();
            }
        }

        public static string ToUnprotectedString(Secret secret)
        {
            if (secret == null)
                return null;
            using (var copy = secret.Copy().Unprotect())
                return copy.ToUnprotectedString();
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;
            if (ReferenceEquals(s_current, this))
                s_current = _previous;
            if (_ownsKey)
                _contextKey?.Dispose();
        }
    }
}
