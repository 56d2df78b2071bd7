using System;
using System.Security.Cryptography;

namespace Obrabex.Common.Crypto
{
    /// <summary>
    /// Encrypts and decrypts CBC encrypted sectors in common disk encryption systems.
    /// </summary>
    internal class CbcSectorTransformer : ISectorTransformer, IDisposable
    {
        private readonly SymmetricAlgorithm _algorithm;
        private readonly bool _encrypt;
        private readonly Secret _key;
        private readonly ICryptoTransform _tweak;
        private bool _disposed;
        protected byte[] _tmpbuf = new byte[16];

        /// <summary>
        /// The finalizer touches no managed members, since they may already be finalized.
        /// </summary>
        ~CbcSectorTransformer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases the key material and cryptographic resources held by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void throwIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _tweak?.Dispose();
                _key?.Dispose();
                if (_tmpbuf != null) Secret.Zeroize(_tmpbuf);
                _algorithm?.Clear();
            }

            _disposed = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CbcSectorTransformer"/>
        /// class with the specified cryptographic algorithm and mode.
        /// </summary>
        /// <param name="algorithm">
        /// The <see cref="SymmetricAlgorithm"/> to use.
        /// </param>
        /// <param name="key">
        /// Key to use for encryption.
        /// </param>
        /// <param name="tweak">
        /// Tweak to use for encryption.
        /// </param>
        /// <param name="encrypt">
        /// If <c>true</c> the transformer will encrypt, otherwise decrypt.
        /// </param>
        public CbcSectorTransformer(SymmetricAlgorithm algorithm, Secret key, byte[] tweak, bool encrypt)
        {
            _algorithm = algorithm;
            _encrypt = encrypt;

            // Create an encrypted tweak
            _algorithm.Padding = PaddingMode.None;
            // ECB without padding encrypts the sector number as a single independent block, with
            // no IV.
            _algorithm.Mode = CipherMode.ECB;
            _tweak = _algorithm.CreateEncryptor(tweak, null);
            _key = key.Copy().Protect(); // Defer unprotect until transform
        }

        /// <summary>
        /// Encrypts or decrypts a sector that is CBC encrypted, as per specification.
        /// </summary>
        /// <remarks>
        /// This function uses an unsafe memory copy operation which is considered very safe
        /// because we know that we produce the exact size
        /// </remarks>
        /// <param name="sectorAddress">
        /// Sector number to transform.
        /// </param>
        /// <param name="sector">
        /// Data to transform.
        /// </param>
        /// <exception cref="CryptographicUnexpectedOperationException">
        /// <para>
        /// The padding was <em>finalized</em> despite there being no padding. This is a
        /// sanity-check that should never fail.
        /// </para>
        /// </exception>
        public void Transform(ulong sectorAddress, byte[] sector)
        {
            throwIfDisposed();
            var block = new Block(sectorAddress);
            // The block built from the sector number goes through the ECB tweak encryptor, and its
            // bytes become this sector's IV.
            block.Transform(_tweak, _tmpbuf);

            byte[] key = null;
            byte[] iv = null;
            Secret unk = null;

            try
            {
                // A copy is unprotected so that the stored key stays protected between calls.
                unk = _key.Copy();
                unk.Unprotect();
                key = unk.ToArray();
                iv = block.ToArray();
                // The constructor left the shared algorithm in ECB mode for the tweak, so CBC must
                // be set again before each CreateEncryptor or CreateDecryptor call.
                _algorithm.Padding = PaddingMode.None;
                _algorithm.Mode = CipherMode.CBC;
                using (var transformer = _encrypt
                    ? _algorithm.CreateEncryptor(key, iv)
                    : _algorithm.CreateDecryptor(key, iv))
                {
                    var encrypted = transformer.TransformFinalBlock(sector, 0, sector.Length);
                    // Without padding the output must match the input length, so the copy below
                    // stays inside the sector. The sector must be a whole number of cipher blocks.
                    if (encrypted.Length != sector.Length)
                    {
                        throw new CryptographicUnexpectedOperationException(
                            "Invalid encryption algorithm mode");
                    }

                    unsafe
                    {
                        fixed (byte* source = encrypted)
                        fixed (byte* sect = sector)
                        {
                            // Copying the result back into the caller's array makes the transform
                            // in place.
                            Memory.memcpy(sect, source, sector.Length);
                        }
                    }

                    Secret.Zeroize(encrypted);
                }
            }
            finally
            {
                // The plaintext key and IV are wiped even when the transform throws.
                unk?.Dispose();
                if (key != null) Secret.Zeroize(key);
                if (iv != null) Secret.Zeroize(iv);
            }
        }
    }
}
