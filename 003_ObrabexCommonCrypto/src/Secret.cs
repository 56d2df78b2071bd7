/*
 * Keeps sensitive bytes either in an unmanaged buffer wrapped by ZeroizingMemoryHandle, when
 * running on Windows with ProtectedMemory usable, or in a managed byte array otherwise, and
 * records which encoded form those bytes are in. Every constructor and factory funnels into init,
 * which picks the storage and copies the bytes in. Protect and Unprotect move the bytes between
 * plaintext and one of several encodings: in-place memory encryption, AES key wrapping, DPAPI
 * blobs, or a reversible XOR mask when ProtectedMemory is unavailable. The padding helpers add and
 * strip the block padding that the memory-encryption modes need, and clear and Dispose wipe or
 * release the buffer. Readers such as ToArray, the indexer, Equals and the hash methods see the
 * stored bytes in their current form, so a protected secret yields ciphertext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.Runtime.InteropServices;


namespace Obrabex.Common.Crypto
{
    /// <summary>
    /// init fills one of the two buffers, chosen by the same process-wide condition every time, so
    /// each reader branches on whether _dataUnix is null to find the bytes.
    /// </summary>
    public sealed class Secret : IDisposable
    {
#pragma warning disable CS0618
        /// <summary>
        /// Computed once when the type is first used and never changed; it decides both where init
        /// stores data and which mechanism Protect and Unprotect use.
        /// </summary>
        private static readonly bool s_isProtectedMemorySupported = getProtectedMemory();
#pragma warning restore CS0618

        /// <summary>
        /// Fixed ASCII bytes used as entropy for machinePersistent when the caller passes none;
        /// Unprotect substitutes the same bytes, so data protected with the default can only be
        /// recovered through this same fallback.
        /// </summary>
        private static readonly byte[] s_defaultMachineEntropy = Encoding.ASCII.GetBytes("MACHINE_ENTROPY_PLACEHOLDER");

        /// <summary>
        /// Unmanaged buffer sized by allocLength rather than by the data length, which leaves room
        /// for the padding that Protect writes in place after the data.
        /// </summary>
        private ZeroizingMemoryHandle _dataWindows;
        /// <summary>
        /// Managed buffer sized exactly to the data, so any padding step in Protect must allocate a
        /// larger array and swap it in.
        /// </summary>
        private byte[] _dataUnix;

        /// <summary>
        /// The total length of _data.
        /// </summary>
        private int _length;
        /// <summary>
        /// Set once by Dispose; after that, throwIfDisposed makes most members throw
        /// ObjectDisposedException.
        /// </summary>
        private bool _disposed = false;
        /// <summary>
        /// Labels the encoding of the stored bytes, not a request; Equals compares it together with
        /// the bytes, and Unprotect dispatches on it.
        /// </summary>
        private SecretProtection _protection = SecretProtection.none;

        /// <summary>
        /// Produces an empty secret with no buffer, so Length is 0 and IsEmpty is true.
        /// </summary>
        public Secret()
        {
        }

        /// <summary>
        /// Passing a null source makes init skip the copy, leaving a zero-filled buffer of the
        /// given length to be filled through the indexer.
        /// </summary>
        public unsafe Secret(int length) : this()
        {
            init((void*)null, length, SecretProtection.none);
        }

        /// <summary>
        /// Duplicates the stored bytes and the protection label without decoding them, so a
        /// protected source gives an equally protected copy that Unprotect can decode in the same
        /// way; a null or empty source leaves this secret empty.
        /// </summary>
        public Secret(Secret otherSecret) : this()
        {
            if (otherSecret != null && otherSecret._length > 0)
            {
                if (otherSecret._dataWindows != null)
                {
                    init(otherSecret._dataWindows.DangerousGetHandle(), otherSecret._length, otherSecret._protection);
                }
                else
                {
                    init(otherSecret._dataUnix, otherSecret._length, otherSecret._protection);
                }
                // Keeps the source's byte count, which for memory-encrypted secrets includes the
                // padding bytes that Protect added.
                _length = otherSecret._length;
            }
        }

        /// <summary>
        /// The pointer must stay valid for the call; init copies length bytes from it and labels
        /// them with the given protection without encrypting anything.
        /// </summary>
        internal unsafe Secret(byte* data, int length, SecretProtection protection) : this()
        {
            init(data, length, protection);
        }

        /// <summary>
        /// Windows only; the SecureString is exposed as UTF-16, so the byte length is twice the
        /// character count, e.g. 5 characters become 10 bytes. The copied bytes are then
        /// process-protected.
        /// </summary>
        public Secret(SecureString s) : this()
        {
            if (s != null && s.Length > 0)
            {
                // windows implementation
                if (!CryptoFactory.IsWindows)
                    throw new NotImplementedException();

                // Produces a temporary unmanaged plaintext copy of the string that has to be wiped
                // and freed once init has copied it.
                var secureStringPtr = Marshal.SecureStringToGlobalAllocUnicode(s);
                init(secureStringPtr, s.Length*2, SecretProtection.none);

                // protect the memory;
                Protect();
                // Runs after init has copied the bytes and Protect has encrypted the secret's own
                // buffer, so the temporary plaintext is zeroed and freed last.
                Marshal.ZeroFreeGlobalAllocUnicode(secureStringPtr);
            }
        }

        /// <summary>
        /// Overwrites the array's contents with zeros through Memory.memzero.
        /// </summary>
        public static void Zeroize(byte[] data)
        {
            Memory.memzero(data);
        }

        /// <summary>
        /// Zeroes len bytes starting at the unmanaged address.
        /// </summary>
        public static void Zeroize(IntPtr dest, int len)
        {
            Memory.memzero(dest, len);
        }

        /// <summary>
        /// Zeroes len bytes at the raw pointer; the caller must keep the memory pinned or unmanaged
        /// for the call.
        /// </summary>
        public static unsafe void Zeroize(void* dest, int len)
        {
            Memory.memzero(dest, len);
        }

        /// <summary>
        /// Overwrites the string's own characters in place through a pinned pointer, two bytes per
        /// UTF-16 character; null or empty strings are left alone, and interned strings are skipped
        /// because every use of that literal shares the same instance.
        /// </summary>
        public static unsafe void Zeroize(string str)
        {
            // get pointer to string
            if (!string.IsNullOrEmpty(str) && string.IsInterned(str) == null)
            {
                fixed (char* pStr = str)
                {
                    Zeroize(pStr, str.Length*2);
                }
            }
        }

        /// <summary>
        /// Copies the bytes as given and labels them unprotected.
        /// </summary>
        public static Secret FromByteArray(byte[] data)
        {
            return FromByteArray(data, SecretProtection.none);
        }

        /// <summary>
        /// The protection argument only labels the bytes as already being in that encoded form;
        /// nothing is encrypted here. An empty array gives an empty secret, and a null array fails
        /// at data.Length.
        /// </summary>
        public static unsafe Secret FromByteArray(byte[] data, SecretProtection protection)
        {
            if (data.Length == 0)
                return new Secret();

            fixed (byte* pData = data)
            {
                return new Secret(pData, data.Length, protection);
            }
        }

        /// <summary>
        /// Returns an empty secret for an empty array or a count of zero or less before validating
        /// offset. Otherwise the range must fit inside the array, e.g. with 10 bytes, offset 8 and
        /// count 3 reach byte 11 and throw for count.
        /// </summary>
        public static unsafe Secret FromByteArray(byte[] data, int offset, int count, SecretProtection protection)
        {
            if (data.Length == 0 || count <= 0)
                return new Secret();

            if (offset < 0 || offset >= data.Length)
                throw new ArgumentOutOfRangeException("offset");

            if (count < 0 || count+offset > data.Length)
                throw new ArgumentOutOfRangeException("count");

            fixed ( byte* pData = data )
            {
                return new Secret(pData+offset, count, protection);
            }
        }

        /// <summary>
        /// Stores the text as UTF-16 bytes, two per character, copied from a temporary char array
        /// that is zeroed right after; toBeSecured itself is left as it is.
        /// </summary>
        public static unsafe Secret FromString(string toBeSecured)
        {
            if (string.IsNullOrEmpty(toBeSecured))
                return new Secret();

            fixed (char* pStr = toBeSecured.ToCharArray())
            {
                // create it with no protection
                var result = new Secret();
                result.init(pStr, toBeSecured.Length * 2, SecretProtection.none);
                Zeroize(pStr, toBeSecured.Length * 2);

                return result;
            }
        }

        /// <summary>
        /// Reinterprets the stored bytes as UTF-16, so 10 bytes become 5 characters and an odd
        /// trailing byte is ignored; protected secrets are refused because their bytes are
        /// ciphertext.
        /// </summary>
        public unsafe string ToUnprotectedString()
        {
            if (_protection != SecretProtection.none)
                throw new InvalidOperationException("Secret is protected");
            if (_dataUnix != null)
            {
                fixed (byte* pData = _dataUnix)
                {
                    return new string((char*) pData, 0, Length/2);
                }
            }
            // On the unmanaged path, a missing handle or zero length gives an empty string instead
            // of reading the pointer.
            return _dataWindows == null
                ? string.Empty
                : (_length == 0
                    ? string.Empty
                    : new string((char*) _dataWindows.DangerousGetHandle().ToPointer(), 0, Length/2));
        }

        /// <summary>
        /// Encodes the stored bytes as Base64; a protected secret's bytes are ciphertext and get
        /// the enum name and a colon as a prefix, e.g. "process:" plus Base64, which FromXmlString
        /// splits off again.
        /// </summary>
        public string ToXmlString()
        {
            if (_protection == SecretProtection.none)
                return Convert.ToBase64String(ToArray());

            return _protection + ":" + Convert.ToBase64String(ToArray());
        }

        /// <summary>
        /// The parsed bytes are copied into the secret and then zeroed in the finally block even if
        /// FromByteArray throws; the protection argument only labels them.
        /// </summary>
        public static Secret FromHexString(string hexString, SecretProtection protection)
        {
            byte[] data = null;
            try
            {
                data = ParseHexString(hexString);
                return FromByteArray(data, protection);
            }
            finally
            {
                Zeroize(data);
            }
        }

        /// <summary>
        /// Reads two characters per byte, high nibble first, e.g. "1A" gives 0x1A, which is 26.
        /// Null gives null and "" gives an empty array; an odd-length string makes the last pass
        /// read one character past the end and throw IndexOutOfRangeException.
        /// </summary>
        public static byte[] ParseHexString(string hexString)
        {
            if (hexString == null)
            {
                return null;
            }

            if (hexString.Length == 0)
            {
                return new byte[0];
            }

            var rv = new byte[hexString.Length / 2];
            for (var i = 0; i < hexString.Length; i += 2)
            {
                rv[i / 2] = (byte)((fromHex(hexString[i]) << 4) | fromHex(hexString[i + 1]));
            }
            return rv;
        }

        /// <summary>
        /// Lowercase a to f map to 10 to 15; anything at or above 'A' is treated as an uppercase
        /// hex letter, and everything below as a digit.
        /// </summary>
        private static byte fromHex(char p)
        {
            if (p >= 'a' && p <= 'f')
            {
                return (byte)(p - 'a' + 10);
            }
            return (byte)(p >= 'A' ? p - 'A' + 10 : p - '0');
        }

        /// <summary>
        /// Null or empty input gives null. A leading "name:" prefix selects the protection, "str"
        /// means the rest is plain text, and text without a prefix is Base64 unless decoding fails,
        /// in which case the whole text is taken as plain text.
        /// </summary>
        public static Secret FromXmlString(string xmlString)
        {
            if (string.IsNullOrEmpty(xmlString))
                return null;

            SecretProtection protection;
            // The separator is searched for only in the first 25 characters, so only a short
            // prefix is treated as a protection name.
            var lengthLimited = xmlString.Substring(0, Math.Min(xmlString.Length, 25));
            string dataStr;

            // extract protection if applicable
            var colonPos = lengthLimited.IndexOf(':');
            // With no prefix, dataStr is the caller's own string, which is why the finally block
            // leaves it alone.
            if (colonPos == -1)
            {
                // default to none
                protection = SecretProtection.none;
                dataStr = xmlString;
            }
            else
            {
                // Backwards compatibility with legacy plaintext XML strings, adding legacy option "str"
                if (lengthLimited.Substring(0, colonPos) == "str")
                {
                        // Legacy form: the text after "str:" is the secret itself rather than
                        // Base64, and it is stored as UTF-16 bytes.
                        return FromString(xmlString.Substring(colonPos + 1));
                }
                // The enum name is parsed ignoring case, so "Process" and "process" are both
                // accepted; an unknown name makes Enum.Parse throw ArgumentException.
                protection = (SecretProtection)Enum.Parse(typeof(SecretProtection), lengthLimited.Substring(0, colonPos), true);
                dataStr = xmlString.Substring(colonPos + 1);
            }
            // parse data
            byte[] data = null;
            try
            {
                // Decodes the payload, which for a protected prefix is ciphertext; FromByteArray
                // only copies it and applies the label.
                data = Convert.FromBase64String(dataStr);
                // The decoded array is copied here, and the finally block zeroes it afterwards.
                return FromByteArray(data, protection);
            }
            catch (FormatException)
            {
                // not a base64 string? assume string with no encryption
                if (protection == SecretProtection.none && colonPos == -1)
                {
                    // Only text with no prefix falls back to plain text; a failed decode after an
                    // explicit prefix is rethrown.
                    return FromString(xmlString);
                }
                // something's really wrong
                throw;
            }
            finally
            {
                // The substring after the colon is a fresh string created here, so it can be wiped
                // without touching the caller's text.
                if (colonPos != -1)
                {
                    Zeroize(dataStr);
                }
                // The decoded array is wiped on success and on failure.
                Zeroize(data);
            }
        }

        /// <summary>
        /// Copies the characters straight into a new SecureString; an empty or null input gives an
        /// empty one, and the source string is not wiped.
        /// </summary>
        public static unsafe SecureString StringToSecureString(string toBeSecured)
        {
            if (string.IsNullOrEmpty(toBeSecured))
                return new SecureString();

            fixed (char* pStr = toBeSecured)
            {
                return new SecureString(pStr, toBeSecured.Length);
            }
        }

        /// <summary>
        /// Fills a temporary array from CryptoFactory.Random, copies it into an unprotected secret
        /// and then zeroes the array. A count of 0 gives an empty secret, and a negative count
        /// makes the array allocation throw OverflowException.
        /// </summary>
        public static Secret FromRandomBytes(int bytes)
        {
            var password = new byte[bytes];
            CryptoFactory.Random.GetBytes(password);
            var r = FromByteArray(password, SecretProtection.none);
            Zeroize(password);
            return r;
        }

        /// <summary>
        /// Reports ProtectedMemory as usable unless a nonzero DPMem registry value under the vendor
        /// key in HKEY_LOCAL_MACHINE\Software turns it off, or a trial protection call throws; any
        /// exception counts as unsupported.
        /// </summary>
        private static bool getProtectedMemory()
        {
            const string keypath = @"HKEY_LOCAL_MACHINE\Software";
            try
            {
                // Outside Mono, a 64-bit process reads the key under Wow6432Node, the 32-bit
                // registry view, while Mono and 32-bit processes use the plain path.
                var wow64Prefix = CryptoFactory.IsMono || IntPtr.Size == 4 ? string.Empty : @"\Wow6432Node";
                var dpmem = 0;
                // Registry.GetValue returns null when the key is missing and the given default 0
                // when the value is missing, so both cases leave protection enabled.
                if (!CryptoFactory.IsMono)
                    dpmem = (int)(Microsoft.Win32.Registry.GetValue(keypath + wow64Prefix + @"\Obrabex", "DPMem", 0) ?? 0);

                if (dpmem != 0)
                    return false;

                // A 64-byte trial buffer meets ProtectedMemory's requirement of a length in
                // multiples of 16; if the platform cannot protect memory this throws and the catch
                // reports false.
                ProtectedMemory.Protect(new byte[64], MemoryProtectionScope.SameProcess);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static bool IsProtectedMemorySupported { get { return s_isProtectedMemorySupported; } }

        /// <summary>
        /// Gives an independent secret with the same stored bytes and the same protection label,
        /// leaving this one unchanged.
        /// </summary>
        public Secret Copy()
        {
            throwIfDisposed();
            return new Secret(this);
        }

        /// <summary>
        /// Consider using <see cref="ToArray"/> instead.
        /// </summary>
        /// <returns>
        /// A <see cref="byte"/> array.
        /// </returns>
        [Obsolete("Use ToArray instead")]
        public byte[] DataToArray()
        {
            return ToArray();
        }

        public byte[] ToArray()
        {
            // Returns a new managed array with the bytes in their stored form, ciphertext if
            // protected; nothing in this class wipes that array afterwards.
            throwIfDisposed();
            if (_length == 0)
                return new byte[0];

            var data = new byte[_length];
            if (_dataUnix != null)
            {
                // Only the first _length bytes are copied, so spare room in the buffer is never
                // included.
                Array.Copy(_dataUnix, data, _length);
            }
            else
            {
                Marshal.Copy(_dataWindows.DangerousGetHandle(), data, 0, _length);
            }
            return data;
        }

        /// <summary>
        /// Create a new key based on this secret and the specified key identifier.
        /// </summary>
        /// <remarks>The secret used for this key must have a high entropy to create a secure key.
        /// The keyId does not have to be a secret, but should be kept unique for each purpose.</remarks>
        /// <param name="keyId">A unique identifier for the key, such as the GUID of the file being encrypted.</param>
        /// <param name="keyLength">The length of key to return, at most 32 bytes.</param>
        /// <returns>A new secret key.</returns>
        public Secret DeriveKey(Guid keyId, int keyLength)
        {
            // The key is the first keyLength bytes of SHA-256 over the 16 GUID bytes followed by
            // the plaintext secret, e.g. keyLength 16 keeps bytes 0 to 15 of the 32-byte digest. A
            // keyLength of zero or less gives an empty secret, which stays unprotected.
            throwIfDisposed();
            if (keyLength > 32)
                throw new ArgumentOutOfRangeException("keyLength");

            // if the secret is protected, automatically unwrap it first
            if (IsProtected)
            {
                // Decoding happens on a copy that is disposed afterwards, so this secret keeps its
                // protection.
                using (Secret keyMaterial = Copy())
                {
                    keyMaterial.Unprotect();
                    return keyMaterial.DeriveKey(keyId, keyLength);
                }
            }
            
            // hash the data and add the id to the data
            var sha256 = CryptoFactory.CreateSHA256();
            var idBytes = keyId.ToByteArray();
            // The hash input is 16 GUID bytes plus Length plaintext bytes, filled through the
            // indexer and zeroed once hashed.
            var hashdata = new byte[idBytes.Length + Length];
            idBytes.CopyTo(hashdata, 0);
            for (int i = 0; i < Length; i++)
            {
                hashdata[idBytes.Length + i] = this[i];
            }

            // Takes only the requested prefix of the digest.
            var key = Secret.FromByteArray(sha256.ComputeHash(hashdata), 0, keyLength, SecretProtection.none);
            Secret.Zeroize(hashdata);
            // Applies the default process-scope protection before the key is returned.
            key.Protect();

            return key;
        }

        /// <summary>
        ///     Creates a System.Security.SecureString object that contains a copy of the current secret, but with
        ///     no protection. This is to allow inter-operation with older libraries that do not
        ///     support Secret, and use SecureString instead.
        ///     <para/>
        ///     Obviously, this defeats protections and should be used with extreme caution.
        ///     You may want to consider methods like Marshal.ZeroFreeGlobalAllocUnicode after you use ToSecureString().
        /// </summary>
        public unsafe SecureString ToSecureString()
        {
            // Empty secrets skip all decoding and return an empty SecureString.
            if (_length == 0)
                return new SecureString();

            if (IsProtected)
            {
                // A protected secret is decoded on a disposable copy, so this secret stays
                // protected; the result holds the plaintext.
                using (var temp = new Secret(this).Unprotect())
                {
                    return temp.ToSecureString();
                }
            }

            if (_dataUnix != null)
            {
                fixed (byte* pData = _dataUnix)
                {
                    // The stored bytes are read as UTF-16, so the character count is half the byte
                    // count.
                    return new SecureString((char*)pData, _length/2);
                }
            }
            var sptr = (char*) _dataWindows.DangerousGetHandle().ToPointer();
            return new SecureString(sptr, _length/2);
        }

        public Secret Protect()
        {
            // The parameterless form uses process scope.
            return Protect(SecretProtection.process);
        }

        public Secret Protect(SecretProtection protection)
        {
            return Protect(protection, null);
        }

        /// <summary>
        /// Requesting the current state or none returns at once without changes, so Protect(none)
        /// never decodes anything. Switching between protection types decodes first, except for AES
        /// targets, which decode inside their own branch. An empty secret returns before the label
        /// changes. The label is updated only after the chosen mechanism succeeds.
        /// </summary>
        public unsafe Secret Protect(SecretProtection protection, Secret entropy)
        {
            if (_protection == protection || protection == SecretProtection.none)
                return this;

            // we can't go to a more easily protected state -- so unprotect it first
            if (_protection != SecretProtection.none)
            {
                switch (protection)
                {
                    // the aes modes don't need to unprotect before aeskeywrap or aesencrypt
                    // since the unprotect/reprotect cost is way higher than the unlikely
                    // scenario a developer would set something in a more protected state in the first place
                    // (such as directly after initializing in the constructor)
                    case SecretProtection.aesKeyWrap:
                    case SecretProtection.aesEncrypt:
                        break;

                    default:
                        // Decoding first and then recursing means the nested call starts from
                        // plaintext and takes the normal path for the target type.
                        Unprotect();
                        return Protect(protection, entropy);
                }
            }

            // A zero-length secret keeps its label of none because this return comes before
            // _protection is set.
            if (_length == 0)
                return this;

            switch (protection)
            {
                case SecretProtection.process:
                case SecretProtection.user:
                case SecretProtection.machine:
#pragma warning disable CS0618
                    // Fallback when ProtectedMemory is unavailable: each byte is XORed with the
                    // low byte of 0xa5 + i, e.g. at i = 100 that is 9, and with the entropy bytes
                    // repeated. Applying the same operation again restores the data, so the length
                    // does not change and no padding is added.
                    if (!IsProtectedMemorySupported)
                    {
                        // In rare cases, Unix systems are not able to use ProtectedMemory.
                        //We swap to a lesser protection and rely on plat-specific controls to prevent swapping.
                        for (int i = 0; i < _dataUnix.Length; i++)
                        {
                            _dataUnix[i] ^= (byte) (0xa5 + i);

                            if (entropy != null && entropy.Length > 0)
                            {
                                _dataUnix[i] ^= entropy[i%entropy.Length];
                            }
                        }
                    }
                    else if (CryptoFactory.IsMono)
                    {
                        // Mono supports the ProtectedMemory stuff
                        var protectionScope = MemoryProtectionScope.CrossProcess;
                        if (protection == SecretProtection.user)
                            protectionScope = MemoryProtectionScope.SameLogon;
                        if (protection == SecretProtection.machine)
                            protectionScope = MemoryProtectionScope.CrossProcess;

                        // Managed path: a larger array of allocLength bytes receives the data and
                        // its padding, is encrypted, and replaces the old array after the old one
                        // is zeroed; _length grows to the padded size.
                        if (_dataWindows == null)
                        {
                            var paddedData = new byte[allocLength(_length)];
                            Buffer.BlockCopy(_dataUnix, 0, paddedData, 0, _length);
                            _length = applyPad(paddedData, _length, NativeMethods.RTL_ENCRYPT_MEMORY_SIZE);
                            ProtectedMemory.Protect(paddedData, protectionScope);
                            Zeroize(_dataUnix);
                            _dataUnix = paddedData;
                        }
                        else
                        {
                            // Unmanaged path: the padding is written in place, since allocLength
                            // left room for it; the padded bytes are encrypted in a managed copy,
                            // written back over the original buffer, and the copy is then zeroed.
                            var origPtr = _dataWindows.DangerousGetHandle();
                            var padLen = applyPad(origPtr, _length, NativeMethods.RTL_ENCRYPT_MEMORY_SIZE);
                            var paddedData = new byte[padLen];
                            Marshal.Copy(origPtr, paddedData, 0, padLen);
                            _length = padLen;

                            ProtectedMemory.Protect(paddedData, protectionScope);
                            Marshal.Copy(paddedData, 0, origPtr, padLen);
                            Zeroize(paddedData);
                        }
                    }
#pragma warning restore CS0618
                    else
                    {
                        // RtlEncryptMemory takes no caller entropy, so passing entropy is refused
                        // rather than ignored.
                        if (entropy != null)
                        {
                            throw new ArgumentOutOfRangeException("entropy",
                                "entropy cannot be specified for this protection type");
                        }
                        uint opt = 0;
                        if (protection == SecretProtection.user)
                            opt = 2; // CRYPTPROTECTMEMORY_SAME_LOGON
                        if (protection == SecretProtection.machine)
                            opt = 1; // CRYPTPROTECTMEMORY_CROSS_PROCESS

                        var origPtr = _dataWindows.DangerousGetHandle();
                        // Padding goes in place past the data, then padLen bytes are encrypted in
                        // place; _length is raised to the padded size only after the call reports
                        // success.
                        var padLen = applyPad(origPtr, _length, NativeMethods.RTL_ENCRYPT_MEMORY_SIZE);
                        var status = NativeMethods.RtlEncryptMemory(origPtr, (uint) padLen, opt);
                        // A negative NTSTATUS means failure and is turned into a Win32 error code
                        // for the exception.
                        if (status < 0)
                            throw new CryptographicException(NativeMethods.LsaNtStatusToWinError(status));
                        _length = padLen;
                    }
                    break;

                case SecretProtection.aesEncrypt:
                case SecretProtection.aesKeyWrap:
                    {
                        // For the AES modes, the entropy argument is the wrapping key itself, so
                        // it is mandatory.
                        if (entropy == null)
                            throw new ArgumentNullException("entropy", "Encryption key is required");
                        using (var aes = CryptoFactory.CreateAES())
                        {
                            try
                            {
                                // we support 16, 24 or 32 byte keys
                                using (var tmpEntropy = entropy.Copy())
                                {
                                    // make sure the entropy is unprotected before we try to use it
                                    if (_protection != SecretProtection.none)
                                    {
                                        // Entropy secret in this case is also the stash secret
                                        Unprotect();                                    
                                    }

                                    // The key is decoded on a copy so the caller's key secret
                                    // keeps its own protection, and the check sees the real key
                                    // length.
                                    tmpEntropy.Unprotect();
                                    // Only 16-, 24- and 32-byte keys, the AES-128, AES-192 and
                                    // AES-256 sizes, are accepted.
                                    if (tmpEntropy.Length != 16 &&
                                        tmpEntropy.Length != 24 &&
                                        tmpEntropy.Length != 32)
                                    {
                                        throw new ArgumentOutOfRangeException("entropy",
                                            $"Key length ({tmpEntropy.Length}) is not valid");
                                    }


                                    // need to apply padding manually to work with the DangerousGetHandle()
                                    if (protection == SecretProtection.aesKeyWrap)
                                    {
                                        // the Key-wrapping (rfc3394) spec explicitly states that the value will only be
                                        // even multiple of 8 bytes - so we can just verify that we'll arrive at a 40 byte value
                                        // (5 * 64 bit addtion)
                                        if (_length != 16 &&
                                            _length != 24 &&
                                            _length != 32)
                                        {
                                            throw new InvalidOperationException("Invalid secret length");
                                        }
                                    }
                                    else
                                    {
                                        // no handles available with Aes
                                        if (_dataUnix == null)
                                        {
                                            var origPtr = _dataWindows.DangerousGetHandle();
                                            _length = applyPad(origPtr, _length, 8);
                                        }
                                        else
                                        {
                                            // The size is the next multiple of 8 strictly above
                                            // _length, e.g. 13 becomes 16 and 16 becomes 24, which
                                            // matches the padding applyPad writes.
                                            var tmpData = new byte[_length + (8 - (_length%8))];
                                            Buffer.BlockCopy(_dataUnix, 0, tmpData, 0, _length);
                                            _length = applyPad(tmpData, _length, 8);
                                            Zeroize(_dataUnix);
                                            _dataUnix = tmpData;
                                        }
                                    }

                                    byte[] keyKey = null;
                                    byte[] secretData = null;
                                    byte[] wrappedData = null;
                                    {
                                        try
                                        {
                                            // The plaintext is taken out as an array and the
                                            // buffer is wiped by clear before the wrapped bytes
                                            // are written back through init, which also sets the
                                            // label.
                                            secretData = ToArray();
                                            clear();
                                            keyKey = tmpEntropy.ToArray();
                                            wrappedData = AesKeyWrap.Wrap(aes, keyKey, secretData);
                                            unsafe
                                            {
                                                fixed (byte* pWrap = wrappedData)
                                                {
                                                    init(pWrap, wrappedData.Length, protection);
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            // Key, plaintext and ciphertext arrays are zeroed
                                            // whether wrapping succeeds or fails.
                                            Zeroize(keyKey);
                                            Zeroize(secretData);
                                            Zeroize(wrappedData);
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                // Releases the key material held by the AES instance even if an
                                // exception escapes.
                                aes.Clear();
                            }
                        }
                        break;
                    }
                case SecretProtection.userPersistent:
                case SecretProtection.machinePersistent:
                    // Without caller entropy, machinePersistent uses the built-in default bytes,
                    // which Unprotect substitutes in the same way.
                    if (protection == SecretProtection.machinePersistent && entropy == null)
                    {
                        entropy = FromByteArray(s_defaultMachineEntropy, SecretProtection.none);
                    }
#pragma warning disable CS0618
                    if (!IsProtectedMemorySupported)
                    {
                        // In rare cases, Unix systems are not able to use ProtectedMemory.
                        //We swap to a lesser protection and rely on plat-specific controls to prevent swapping.
                        if (_protection != SecretProtection.none)
                        {
                            // Entropy secret in this case is also the stash secret
                            Unprotect();
                        }
                        // Same reversible XOR fallback as the memory modes, applied to the
                        // plaintext bytes after any earlier protection has been decoded.
                        for (int i = 0; i < _dataUnix.Length; i++)
                        {
                            _dataUnix[i] ^= (byte)(0xa5 + i);
                            
                            if (entropy != null && entropy.Length > 0)
                            {
                                _dataUnix[i] ^= entropy[i % entropy.Length];
                            }
                        }
                    }
                    else
#pragma warning restore CS0618
                    {
                        // On Mono the plaintext is copied to a managed array and passed to
                        // ProtectedData, the DPAPI wrapper, with LocalMachine scope for
                        // machinePersistent and CurrentUser otherwise.
                        if (CryptoFactory.IsMono)
                        {// ProtectedMemory now a viable DP mechanism (Mono-only).
                            // Mono supports the ProtectedMemory stuff
                            DataProtectionScope dps =  (protection == SecretProtection.machinePersistent ? 
                                DataProtectionScope.LocalMachine : 
                                DataProtectionScope.CurrentUser);

                            // Entropy secret in this case is also the stash secret
                            if (_protection != SecretProtection.none)
                            {
                                Unprotect();
                            }

                            var dataLength = _length;
                            byte[] dataSrc;
                            if (_dataUnix == null)
                            {
                                var origPtr = _dataWindows.DangerousGetHandle();
                                // On the unmanaged path the data is padded first, so the DPAPI
                                // blob covers the padded length, while the managed path passes the
                                // exact bytes.
                                dataLength = applyPad(origPtr, _length, NativeMethods.RTL_ENCRYPT_MEMORY_SIZE);
                                dataSrc = new byte[dataLength];
                                Marshal.Copy(origPtr, dataSrc, 0, dataLength);
                            }
                            else
                            {
                                dataSrc = new byte[_length];
                                Buffer.BlockCopy(_dataUnix, 0, dataSrc, 0, _length);
                            }

                            // DPAPI needs the entropy in plaintext, so a decoded copy is used and
                            // disposed afterwards; the entropy array is zeroed in the finally
                            // block.
                            using (var tmpEntropy = entropy == null ? null : entropy.Copy().Unprotect())
                            {
                                var entropyArray = tmpEntropy != null ? tmpEntropy.ToArray() : null;

                                try
                                {
                                    var result = ProtectedData.Protect(dataSrc, entropyArray, dps);
                                    clear();

                                    fixed (byte* pSafe = result)
                                    {
                                        init(pSafe, result.Length, protection);
                                        Zeroize(pSafe, result.Length);
                                        // This break leaves the switch, so the native
                                        // CryptProtectData code below runs only when this Mono
                                        // block was not taken.
                                        break;
                                    }
                                }
                                finally
                                {
                                    if (entropyArray != null)
                                        Zeroize(entropyArray);
                                }
                            }
                        }

                        // Native Windows path: CryptProtectData encrypts the plaintext buffer,
                        // with the decoded entropy, if any, pointing directly at the copy's
                        // unmanaged buffer; that copy therefore has to stay alive until the call
                        // returns, which is why the call sits inside the using block.
                        var promptStruct = new NativeMethods.CRYPTPROTECT_PROMPTSTRUCT();
                        initPromptstruct(ref promptStruct);
                        // CRYPTPROTECT_LOCAL_MACHINE | CRYPTPROTECT_UI_FORBIDDEN, or CRYPTPROTECT_UI_FORBIDDEN alone
                        int flags = protection == SecretProtection.machinePersistent ? 5 : 1;
                        var blobOut = new NativeMethods.DATA_BLOB();
                        var blobIn = new NativeMethods.DATA_BLOB();
                        var blobOptional = new NativeMethods.DATA_BLOB();
                        using (var tmpEntropy = entropy == null ? null : entropy.Copy().Unprotect())
                        {
                            if (tmpEntropy != null && !tmpEntropy.IsEmpty)
                            {
                                blobOptional = new NativeMethods.DATA_BLOB
                                {
                                    cbData = tmpEntropy._length,
                                    pbData = tmpEntropy._dataWindows.DangerousGetHandle()
                                };
                            }

                            if (_protection != SecretProtection.none)
                            {
                                // Entropy secret in this case is also the stash secret
                                Unprotect();
                            }
                            var ptr = _dataWindows.DangerousGetHandle();
                            blobIn.cbData = _length;
                            blobIn.pbData = ptr;

                            // On failure the last Win32 error is rethrown as an exception and the
                            // secret keeps its plaintext and its previous label.
                            if (!NativeMethods.CryptProtectData(ref blobIn, "", ref blobOptional, IntPtr.Zero,
                                ref promptStruct, flags, ref blobOut))
                            {
                                // some better exceptions than default. you can get a comprehensive listing here:
                                // http://blogs.msdn.com/b/cryptoapi/archive/2008/10/21/crypto-error-codes.aspx
                                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                            }
                            // The plaintext is wiped and released before the ciphertext takes its
                            // place.
                            clear();
                        }
                        // The blob returned by CryptProtectData is copied into a new buffer and
                        // then zeroed.
                        init(blobOut.pbData.ToPointer(), blobOut.cbData, protection);
                        Zeroize(blobOut.pbData, blobOut.cbData);
                    }
                    break;
                default:
                    // Every defined target is handled above, since none returns early, so only an
                    // unknown enum value lands here.
                    throw new NotImplementedException();
            }
            _protection = protection;
            return this;
        }

#pragma warning restore CS0612

        /// <summary>
        /// Reports only the length and the protection label, never the contents.
        /// </summary>
        public override string ToString()
        {
            var protection = string.Empty;
#pragma warning disable CS0618
            return string.Format("Secret(Length:{0}, Protection: {1}{2})", _length, _protection.ToString(), protection);
#pragma warning restore CS0618
        }

        public Secret Unprotect()
        {
            return Unprotect(null);
        }

        /// <summary>
        /// Decoding must mirror Protect, including the same entropy for the XOR fallback, DPAPI and
        /// AES modes. A failure while decoding or checking padding wipes the buffer, leaving an
        /// empty secret that still carries the old label. The label becomes none only when decoding
        /// succeeds.
        /// </summary>
        public unsafe Secret Unprotect(Secret entropy)
        {
            if (_protection == SecretProtection.none)
                return this;

            var oldProtection = _protection;
            switch (oldProtection)
            {
                case SecretProtection.process:
                case SecretProtection.user:
                case SecretProtection.machine:
#pragma warning disable CS0618
                    // Repeats the XOR mask from Protect; because XOR undoes itself, the same
                    // entropy restores the plaintext, and any other entropy silently gives
                    // different bytes.
                    if (!IsProtectedMemorySupported)
                    {
                        // In rare cases, Unix systems are not able to use ProtectedMemory.
                        //We swap to a lesser protection and rely on plat-specific controls to prevent swapping.
                        for (int i = 0; i < _dataUnix.Length; i++)
                        {
                            _dataUnix[i] ^= (byte) (0xa5 + i);

                            if (entropy != null && entropy.Length > 0)
                            {
                                _dataUnix[i] ^= entropy[i%entropy.Length];
                            }
                        }
                    }
                    else
#pragma warning restore CS0618
                    {
                        // The scope has to match the one Protect used: process and machine map to
                        // CrossProcess and user maps to SameLogon.
                        if (CryptoFactory.IsMono)
                        {
                            // Mono supports the ProtectedMemory stuff
                            var protectionScope = MemoryProtectionScope.CrossProcess;
                            if (_protection == SecretProtection.user)
                                protectionScope = MemoryProtectionScope.SameLogon;
                            if (_protection == SecretProtection.machine)
                                protectionScope = MemoryProtectionScope.CrossProcess;

                            // Decrypts a managed copy, writes it back over the stored buffer, and
                            // shortens _length by the padding that Protect added.
                            var data = ToArray();

                            try
                            {
                                ProtectedMemory.Unprotect(data, protectionScope);
                                if (_dataUnix != null)
                                {
                                    Buffer.BlockCopy(data, 0, _dataUnix, 0, data.Length);
                                    _length = adjustedLengthFromPad(_dataUnix, data.Length,
                                        NativeMethods.RTL_ENCRYPT_MEMORY_SIZE);
                                }
                                else
                                {
                                    var unprotectedPtr = _dataWindows.DangerousGetHandle();
                                    Marshal.Copy(data, 0, unprotectedPtr, data.Length);
                                    _length = adjustedLengthFromPad(unprotectedPtr, data.Length,
                                        NativeMethods.RTL_ENCRYPT_MEMORY_SIZE);
                                }
                            }
                            catch
                            {
                                // Wiping on failure means a bad decode leaves an empty secret
                                // rather than partly decoded bytes.
                                clear();
                                throw;
                            }
                            finally
                            {
                                Zeroize(data);
                            }
                        }
                        else
                        {
                            uint opt = 0;
                            if (_protection == SecretProtection.user)
                                opt = 2; // CRYPTPROTECTMEMORY_SAME_LOGON
                            if (_protection == SecretProtection.machine)
                                opt = 1; // CRYPTPROTECTMEMORY_CROSS_PROCESS

                            var ptr = _dataWindows.DangerousGetHandle();
                            // Decrypts the padded length in place, then adjustedLengthFromPad
                            // removes the padding, throwing NTE_BAD_DATA if it does not check out.
                            var status = NativeMethods.RtlDecryptMemory(ptr, (uint) _length, opt);
                            if (status < 0)
                                throw new CryptographicException(NativeMethods.LsaNtStatusToWinError(status));

                            try
                            {
                                _length = adjustedLengthFromPad(ptr, _length, NativeMethods.RTL_ENCRYPT_MEMORY_SIZE);
                            }
                            catch
                            {
                                clear();
                                throw;
                            }
                        }
                    }
                    break;
                case SecretProtection.aesEncrypt:
                case SecretProtection.aesKeyWrap:
                    {
                        // The same AES key used in Protect must be given; it is decoded on a copy
                        // and must again be 16, 24 or 32 bytes long.
                        if (entropy == null)
                            throw new ArgumentNullException("entropy");

                        byte[] tmpEntropy = null;
                        byte[] wrappedData = null;
                        using (var aes = CryptoFactory.CreateAES())
                        {
                            try
                            {
                                using (var secEntropyCopy = entropy.Copy())
                                {
                                    secEntropyCopy.Unprotect();
                                    if (secEntropyCopy.Length != 16 &&
                                        secEntropyCopy.Length != 24 &&
                                        secEntropyCopy.Length != 32)
                                    {
                                        throw new ArgumentOutOfRangeException("entropy",
                                            string.Format("Key length ({0}) is not valid", secEntropyCopy.Length));
                                    }

                                    tmpEntropy = secEntropyCopy.ToArray();

                                    // the Key-wrapping (rfc3394) spec explicitly states that the value will only be
                                    // even multiple of 8 bytes - so we can just verify that we'll arrive at a 40 byte value
                                    // (5 * 64 bit addtion)
                                    if (oldProtection == SecretProtection.aesKeyWrap && 
                                        _length != 24 &&
                                        _length != 32 &&
                                        _length != 40)
                                    {
                                        throw new InvalidOperationException("Invalid secret length");
                                    }
                                        
                                    wrappedData = ToArray();

                                    byte[] keyKey = null;
                                    try
                                    {
                                        var hasPad = oldProtection == SecretProtection.aesEncrypt;
                                        // Unwraps with the key; init then replaces the stored
                                        // ciphertext with the plaintext and labels it none.
                                        keyKey = AesKeyWrap.Unwrap(aes, tmpEntropy, wrappedData);

                                        unsafe
                                        {
                                            fixed (byte* p = keyKey)
                                            {
                                                init(p, keyKey.Length, SecretProtection.none);
                                            }
                                        }

                                        // Only aesEncrypt added padding to a multiple of 8, so
                                        // only it strips padding here; invalid padding wipes the
                                        // secret and rethrows.
                                        if (hasPad)
                                        {
                                            try
                                            {
                                                if (_dataUnix == null)
                                                {
                                                    var origPtr = _dataWindows.DangerousGetHandle();
                                                    _length = adjustedLengthFromPad(origPtr, _length, 8);
                                                }
                                                else
                                                {
                                                    _length = adjustedLengthFromPad(_dataUnix, _length, 8);
                                                }
                                            }
                                            catch (Exception)
                                            {
                                                clear();
                                                throw;
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        Zeroize(keyKey);
                                    }
                                }
                            }
                            finally
                            {
                                // The key and ciphertext arrays and the AES state are cleared on
                                // every exit path.
                                Zeroize(tmpEntropy);
                                Zeroize(wrappedData);
                                aes.Clear();
                            }
                        }
                        break;
                    }
                case SecretProtection.userPersistent:
                case SecretProtection.machinePersistent:
                    // Mirrors Protect: machinePersistent without caller entropy uses the built-in
                    // default bytes.
                    if (_protection == SecretProtection.machinePersistent && entropy == null)
                    {
                        entropy = FromByteArray(s_defaultMachineEntropy, SecretProtection.none);
                    }
#pragma warning disable CS0618
                    if (!IsProtectedMemorySupported)
                    {
                        // Undoes the XOR mask that Protect applied; the length stays unchanged.
                        for (int i = 0; i < _dataUnix.Length; i++)
                        {
                            _dataUnix[i] ^= (byte) (0xa5 + i);
                            
                            if (entropy != null && entropy.Length > 0)
                            {
                                _dataUnix[i] ^= entropy[i % entropy.Length];
                            }
                        }
                    }
                    else
#pragma warning restore CS0618
                    {
                        // Mono path: ProtectedData.Unprotect returns the plaintext, which replaces
                        // the ciphertext, and the break skips the native path below.
                        if (CryptoFactory.IsMono)
                        {
                            // Mono supports the ProtectedMemory stuff
                            var dps = (_protection == SecretProtection.machinePersistent ? 
                                DataProtectionScope.LocalMachine :
                                DataProtectionScope.CurrentUser);

                            using (var tmpEntropy = entropy == null ? null : entropy.Copy().Unprotect())
                            {
                                var data = ToArray();
                                var entropyArray = tmpEntropy != null ? tmpEntropy.ToArray() : null;
                                byte[] result = null;

                                try
                                {
                                    result = ProtectedData.Unprotect(data, entropyArray, dps);
                                    clear();

                                    fixed (byte* pSafe = result)
                                    {
                                        init(pSafe, result.Length, SecretProtection.none);
                                        // Leaving the switch here skips the CryptUnprotectData
                                        // code; the finally block still zeroes the entropy, input
                                        // and output arrays.
                                        break;
                                    }
                                }
                                finally
                                {
                                    Zeroize(entropyArray);
                                    Zeroize(data);
                                    Zeroize(result);
                                }
                            }
                        }
                        // Native Windows path with the same flags and entropy as Protect; any
                        // mismatch makes CryptUnprotectData fail and the error is rethrown.
                        var promptStruct = new NativeMethods.CRYPTPROTECT_PROMPTSTRUCT();
                        initPromptstruct(ref promptStruct);
                        // CRYPTPROTECT_LOCAL_MACHINE | CRYPTPROTECT_UI_FORBIDDEN, or CRYPTPROTECT_UI_FORBIDDEN alone
                        int flags = _protection == SecretProtection.machinePersistent ? 5 : 1;
                        var blobIn = new NativeMethods.DATA_BLOB {cbData = _length, pbData = _dataWindows.DangerousGetHandle()}; ;
                        var blobOut = new NativeMethods.DATA_BLOB();
                        var blobOptional = new NativeMethods.DATA_BLOB();
                        using (var tmpEntropy = entropy == null ? null : entropy.Copy().Unprotect())
                        {
                            if (tmpEntropy != null && !tmpEntropy.IsEmpty)
                            {
                                blobOptional = new NativeMethods.DATA_BLOB
                                {
                                    cbData = tmpEntropy._length,
                                    pbData = tmpEntropy._dataWindows.DangerousGetHandle()
                                };
                            }
                            if (!NativeMethods.CryptUnprotectData(ref blobIn, IntPtr.Zero, ref blobOptional, IntPtr.Zero,
                                ref promptStruct, flags, ref blobOut))
                            {
                                // some better exceptions than default. you can get a comprehensive listing here:
                                // http://blogs.msdn.com/b/cryptoapi/archive/2008/10/21/crypto-error-codes.aspx
                                Marshal.ThrowExceptionForHR(Marshal.GetHRForLastWin32Error());
                            }
                        }

                        // need to zeroize the clear-text memory!
                        clear();
                        // Copies the decrypted blob into a fresh buffer, then zeroes the blob that
                        // CryptUnprotectData returned.
                        init(blobOut.pbData, blobOut.cbData, SecretProtection.none);
                        Zeroize(blobOut.pbData, blobOut.cbData);
                    }
                    break;
                default:
                    throw new NotImplementedException();
            }
            _protection = SecretProtection.none;
            return this;
        }

        /// <summary>
        /// Gives access to the stored bytes in their current form, so on a protected secret it
        /// reads and writes ciphertext; valid indexes run from 0 to Length - 1, which includes any
        /// padding counted in _length.
        /// </summary>
        public unsafe byte this[int index]
        {
            get
            {
                throwIfDisposed();
                if (index < 0 || index >= _length)
                    throw new ArgumentOutOfRangeException("index");
                if (_dataUnix != null)
                {
                    return _dataUnix[index];
                }

                var ptr = (byte*) _dataWindows.DangerousGetHandle().ToPointer();
                return ptr[index];
            }
            set
            {
                throwIfDisposed();
                if (index < 0 || index >= _length)
                    throw new ArgumentOutOfRangeException("index");
                if (_dataUnix != null)
                {
                    _dataUnix[index] = value;
                    return;
                }

                var ptr = (byte*) _dataWindows.DangerousGetHandle().ToPointer();
                ptr[index] = value;
            }
        }

        public bool IsProtected
        {
            get
            {
                throwIfDisposed();
                // The label alone decides the answer; an empty secret that was never encoded
                // reports false.
                return _protection != SecretProtection.none;
            }
        }

        public bool IsEmpty
        {
            get
            {
                throwIfDisposed();
                return _length == 0;
            }
        }

        public int Length
        {
            get
            {
                throwIfDisposed();
                return _length;
            }
        }

        public SecretProtection Protection
        {
            get
            {
                throwIfDisposed();
                return _protection;
            }
        }

        /// <summary>
        /// Two null references are equal and one null is unequal; otherwise Equals compares the
        /// contents.
        /// </summary>
        public static bool operator ==(Secret block1, Secret block2)
        {
            bool b1null = (object)block1 == null;
            bool b2null = (object)block2 == null;

            if (b1null && b2null)
                return true;
            if (b1null || b2null)
                return false;
            return block1.Equals(block2);
        }

        public static bool operator !=(Secret block1, Secret block2)
        {
            return !(block1 == block2);
        }

        /// <summary>
        /// Equal only when the length, the protection label and the stored bytes all match, so the
        /// same plaintext under different labels is unequal. A non-Secret argument gives false, but
        /// a disposed secret on either side throws.
        /// </summary>
        public override unsafe bool Equals(object obj)
        {
            var check = obj as Secret;
            throwIfDisposed();
            if (check != null)
                check.throwIfDisposed();
            if (check != null &&
                check._length == _length && check._protection == _protection)
            {
                if (_dataUnix != null)
                {
                    fixed (byte* pLeft = _dataUnix, pRight = check._dataUnix)
                    {
                        return Memory.memequal(pLeft, pRight, _length);
                    }
                }
                return Memory.memequal(_dataWindows.DangerousGetHandle().ToPointer(),
                    check._dataWindows.DangerousGetHandle().ToPointer(), _length);
            }
            return false;
        }

        /// <summary>
        /// For a protected secret, hashes a decoded copy so the value follows the plaintext rather
        /// than the ciphertext; empty or unprotected secrets use GetHashCode directly.
        /// </summary>
        public int GetStableHashCode()
        {
            if (_length == 0 || _protection == SecretProtection.none)
                return GetHashCode();

            using (var unprotected = Copy().Unprotect())
            {
                return unprotected.GetStableHashCode();
            }
        }

        /// <summary>
        /// Hashes at most the first 100 stored bytes, so a protected secret hashes its ciphertext.
        /// E.g. a single byte 0x01 gives 5381 * 34 + 1 = 182955, and the final cast keeps the low
        /// 32 bits. Equal secrets compare equal bytes, so they hash alike.
        /// </summary>
        public override unsafe int GetHashCode()
        {
            // djb2-style hash: hash(i) = hash(i - 1) + 33 * hash(i - 1) + data[i]
            const ulong djb2Init = 5381;
            ulong hash = djb2Init;

            // We limit to the first 100 bytes so we don't need both the protected and unprotected values
            if (_length != 0)
            {
                int len = Math.Min(_length, 100);
                if (_dataUnix != null)
                {
                    for (int i = 0; i < len; i++)
                    {
                        hash += ((hash << 5) + hash) + _dataUnix[i];
                    }
                }
                else
                {
                    var ptr = (byte*) _dataWindows.DangerousGetHandle().ToPointer();
                    for (int i = 0; i < len; i++)
                    {
                        hash += ((hash << 5) + hash) + *ptr++;
                    }
                }
            }

            return (int) hash;
        }

        /// <summary>
        /// The finalizer wipes the data through the same path as Dispose for secrets that were
        /// never disposed.
        /// </summary>
        ~Secret()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because the data has already been wiped.
            GC.SuppressFinalize(this);
        }

        private void throwIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(GetType().ToString());
        }

        /// <summary>
        /// A second call does nothing; the first wipes or releases the data through clear before
        /// marking the secret disposed.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            clear();

            // free unmanaged
            _disposed = true;
        }

        /// <summary>
        /// On Windows with ProtectedMemory, allocates allocLength(len) unmanaged bytes, zeroes them
        /// and copies len bytes; otherwise allocates a managed array of exactly len bytes. A null
        /// source leaves zeros. The old buffer is not released here, so callers that replace
        /// existing contents call clear first.
        /// </summary>
        private unsafe void init(void* data, int len, SecretProtection protection)
        {
            if (CryptoFactory.IsWindows && IsProtectedMemorySupported)
            {
                var newLen = allocLength(len);
                var outerPaddingLength = 0;

                _dataWindows = new ZeroizingMemoryHandle(Marshal.AllocHGlobal(newLen + outerPaddingLength), true);
                if (_dataWindows.IsInvalid)
                    throw new OutOfMemoryException();
                Zeroize(_dataWindows.DangerousGetHandle(), newLen);
                if (data != null)
                    Memory.memcpy(_dataWindows.DangerousGetHandle().ToPointer(), data, len);

            }
            else
            {
                _dataUnix = new byte[len];
                if (data != null)
                {
                    fixed (byte* pData = _dataUnix)
                    {
                        Memory.memcpy(pData, data, len);
                    }
                }
            }
            _length = len;
            _protection = protection;
        }

        /// <summary>
        /// Pins the array for the copy; a null array pins to a null pointer, which gives
        /// zero-filled storage of the given length.
        /// </summary>
        private unsafe void init(byte[] data, int len, SecretProtection protection)
        {
            fixed (void* ptr = data)
            {
                init(ptr, len, protection);
            }
        }

        private unsafe void init(IntPtr data, int len, SecretProtection protection)
        {
            init(data.ToPointer(), len, protection);
        }
        
        /// <summary>
        /// Rounds the length up to a whole number of blocks, adding a full extra block when it is
        /// already aligned, so in-place padding always fits: for block size B, a length of 2B gives
        /// 3B and 2B+1 gives 3B.
        /// </summary>
        private static int allocLength(int length)
        {
            if (length % NativeMethods.RTL_ENCRYPT_MEMORY_SIZE == 0)
                return length + NativeMethods.RTL_ENCRYPT_MEMORY_SIZE;
            return (length + NativeMethods.RTL_ENCRYPT_MEMORY_SIZE - 1) / NativeMethods.RTL_ENCRYPT_MEMORY_SIZE * NativeMethods.RTL_ENCRYPT_MEMORY_SIZE;
        }

        /// <summary>
        /// Sets the structure size that the DPAPI calls check, with no prompt flags, no window and
        /// no prompt text.
        /// </summary>
        private static void initPromptstruct(ref NativeMethods.CRYPTPROTECT_PROMPTSTRUCT ps)
        {
            // Ensure the struct size is specified, per http://msdn.microsoft.com/en-us/library/aa302366.aspx.
            ps.cbSize = Marshal.SizeOf(typeof(NativeMethods.CRYPTPROTECT_PROMPTSTRUCT));
            ps.dwPromptFlags = 0;
            ps.hwndApp = IntPtr.Zero;
            ps.szPrompt = null;
        }

        /// <summary>
        /// The managed array is zeroed in place and kept; the unmanaged handle is disposed and
        /// replaced by one on a null pointer. _length becomes 0 but the protection label is left
        /// unchanged, and an already-empty secret is skipped.
        /// </summary>
        private unsafe void clear()
        {
            if (_length != 0)
            {
                if (_dataUnix != null)
                {
                    fixed (byte* pData = _dataUnix)
                    {
                        Zeroize(pData, _length);
                    }
                }
                else if (_dataWindows != null)
                {
                    _dataWindows.Dispose();
                    _dataWindows = new ZeroizingMemoryHandle(IntPtr.Zero, true);
                }
                _length = 0;
            }
        }

        /// <summary>
        /// Writes N copies of the byte N after the data, where N runs from 1 to blockSize, and
        /// returns the padded length; e.g. with block size 8, length 13 gets three 0x03 bytes and
        /// becomes 16, while 16 gets eight 0x08 bytes and becomes 24. The buffer must have that
        /// room.
        /// </summary>
        private static unsafe int applyPad(IntPtr dataIn, int length, int blockSize)
        {
            var ptr = ((byte*) dataIn.ToPointer()) + length;
            byte paddingAmount = (byte) (blockSize - (length%blockSize));
            for (int i = 0; i < paddingAmount; i++)
            {
                ptr[i] = paddingAmount;
            }
            return length + paddingAmount;
        }

        /// <summary>
        /// Same padding as the pointer form, written into a managed array that must already be long
        /// enough.
        /// </summary>
        private static unsafe int applyPad(byte[] dataIn, int length, int blockSize)
        {
            fixed (byte* pData = dataIn)
            {
                var ptr = pData + length;
                byte paddingAmount = (byte) (blockSize - (length % blockSize));
                for (int i = 0; i < paddingAmount; i++)
                {
                    ptr[i] = paddingAmount;
                }
                return length + paddingAmount;
            }
        }

        /// <summary>
        /// Reads the last byte as the padding count, checks that it is no larger than the block and
        /// that that many trailing bytes all equal it, and returns the length without them, e.g. 16
        /// bytes ending in 03 03 03 give 13. A length that is not a whole number of blocks, or bad
        /// padding, throws NTE_BAD_DATA.
        /// </summary>
        private static unsafe int adjustedLengthFromPad(byte[] _data, int _length, int blockSize)
        {
            fixed (byte* pPtr = _data)
            {
                if (_length % blockSize == 0 && _length >= blockSize)
                {
                    var ptr = pPtr + _length - blockSize;
                    var paddingAmount = ptr[blockSize - 1];
                    if (paddingAmount <= blockSize)
                    {
                        bool padValid = true;
                        for (int i = 0; i < paddingAmount; i++)
                        {
                            if (ptr[blockSize - 1 -i] != paddingAmount)
                                padValid = false;
                        }
                        if (padValid)
                            return _length - paddingAmount;
                    }
                }

                ThrowBadDataException();
            }
            return -1;
        }

        /// <summary>
        /// Pointer form of the padding check: the same rules applied to unmanaged memory.
        /// </summary>
        private static unsafe int adjustedLengthFromPad(IntPtr _data, int _length, int blockSize)
        {
            var ptr = ( (byte*)_data.ToPointer() );
            if (_length % blockSize == 0 && _length >= blockSize)
            {
                var ptrEnd = ptr + _length - blockSize;
                var paddingAmount = ptrEnd[blockSize - 1];
                if (paddingAmount <= blockSize)
                {
                    bool padValid = true;
                    for (int i = 0; i < paddingAmount; i++)
                    {
                        if (ptrEnd[blockSize - 1 - i] != paddingAmount)
                            padValid = false;
                    }
                    if (padValid)
                        return _length - paddingAmount;
                }
            }
            ThrowBadDataException();

            return -1;
        }

        /// <summary>
        /// Throws the NTE_BAD_DATA HRESULT so padding failures look like other cryptographic data
        /// errors.
        /// </summary>
        internal static void ThrowBadDataException()
        {
            //NTE_BAD_DATA
            throw new CryptographicException(unchecked((int)0x80090005));
        }

        /// <summary>
        /// A null reference or a zero-length secret counts as empty; a disposed secret throws
        /// through IsEmpty.
        /// </summary>
        public static bool IsNullOrEmpty(Secret secret)
        {
            if (secret == null)
                return true;

            return secret.IsEmpty;
        }
    }
}
