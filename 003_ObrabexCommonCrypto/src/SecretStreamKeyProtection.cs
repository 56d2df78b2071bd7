/*
 * Wraps and unwraps a SecretStream's AES key using a Secret protection mode and optional extra
 * entropy. The entropy is copied at construction and disposed with this object. The mode is
 * settable, so a reader can adopt the mode found in a stream header.
 */
using System;

namespace Obrabex.Common.Crypto
{
    public class SecretStreamKeyProtection : ISecretStreamKeyProtection, IDisposable
    {
        private readonly Secret _extraEntropy;
        private SecretProtection _protection;

        public SecretStreamKeyProtection(SecretProtection protection, Secret extraEntropy = null)
        {
            _extraEntropy = (extraEntropy != null) ? extraEntropy.Copy() : null;
            _protection = protection;
            // aesEncrypt passed here is stored as aesKeyWrap; the setter below stores any value
            // unchanged.
            if (_protection == SecretProtection.aesEncrypt)
                _protection = SecretProtection.aesKeyWrap;
        }

        public SecretProtection Protection
        {
            get
            {
                return _protection;
            }
            set
            {
                _protection = value;
            }
        }

        public byte[] EncryptKey(Secret key)
        {
            return key.Protect(_protection, _extraEntropy).ToArray();
        }

        public Secret DecryptKey(byte[] encryptedKey)
        {
            return Secret.FromByteArray(encryptedKey, _protection).Unprotect(_extraEntropy);
        }

        public void Dispose()
        {
            _extraEntropy?.Dispose();
        }
    }
}
