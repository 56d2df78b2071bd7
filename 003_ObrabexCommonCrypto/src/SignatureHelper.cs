/*
 * Produces an encoded CMS signed message with the content attached, using native CryptSignMessage
 * on the content of a SignedCms and the settings of a CmsSigner. ComputeSignature first gathers
 * the certificates to embed according to the signer's include option. It then writes those
 * certificates and the signed and unsigned attributes into unmanaged memory from one
 * UnmanagedAllocator, via allocateAttributes. Next it pins the content and calls CryptSignMessage,
 * retrying once with a larger buffer. Finally it trims the output to the reported length.
 * IsStrongHash stands apart and checks whether an OID names a SHA-2 digest or a SHA-2 based RSA or
 * ECDSA signature.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using System.Security.Cryptography;

namespace Obrabex.Common.Crypto
{
    public static class SignatureHelper
    {
        /// <summary>
        /// Dotted OIDs compared by their Value strings. The SHA-1 based ones (sha1, dsaSHA1,
        /// sha1RSASign) are defined here, but IsStrongHash returns false for them.
        /// </summary>
        public static readonly Oid szOID_OIWSEC_sha1 = new Oid("1.3.14.3.2.26");
        public static readonly Oid OID_OIWSEC_dsaSHA1 = new Oid("1.3.14.3.2.27");
        public static readonly Oid OID_NIST_sha256 = new Oid("2.16.840.1.101.3.4.2.1");
        public static readonly Oid OID_NIST_sha384 = new Oid("2.16.840.1.101.3.4.2.2");
        public static readonly Oid OID_NIST_sha512 = new Oid("2.16.840.1.101.3.4.2.3");
        public static readonly Oid OID_OIWSEC_sha1RSASign = new Oid("1.3.14.3.2.29");
        public static readonly Oid OID_RSA_SHA256RSA = new Oid("1.2.840.113549.1.1.11");
        public static readonly Oid OID_RSA_SHA384RSA = new Oid("1.2.840.113549.1.1.12");
        public static readonly Oid OID_RSA_SHA512RSA = new Oid("1.2.840.113549.1.1.13");

        public static readonly Oid OID_ECDSA_SHA256 = new Oid("1.2.840.10045.4.3.2");
        public static readonly Oid OID_ECDSA_SHA384 = new Oid("1.2.840.10045.4.3.3");
        public static readonly Oid OID_ECDSA_SHA512 = new Oid("1.2.840.10045.4.3.4");

        /// <summary>
        /// Returns true only when the dotted value exactly equals one of the nine SHA-256/384/512
        /// OIDs, whether digest, RSA signature or ECDSA signature. For example,
        /// "2.16.840.1.101.3.4.2.1" gives true and "1.3.14.3.2.26" gives false. An Oid with only a
        /// friendly name has a null Value and gives false.
        /// </summary>
        public static bool IsStrongHash(Oid hashAlg)
        {
            if (hashAlg == null || hashAlg.Value == null)
                return false;

            return
                // SHA-2 family in FIPS 180-2
                hashAlg.Value == OID_NIST_sha256.Value ||
                hashAlg.Value == OID_NIST_sha384.Value ||
                hashAlg.Value == OID_NIST_sha512.Value ||

                // RSA in RFC 3447
                hashAlg.Value == OID_RSA_SHA256RSA.Value ||
                hashAlg.Value == OID_RSA_SHA384RSA.Value ||
                hashAlg.Value == OID_RSA_SHA512RSA.Value ||

                // ECDSA in RFC 5758
                hashAlg.Value == OID_ECDSA_SHA256.Value ||
                hashAlg.Value == OID_ECDSA_SHA384.Value ||
                hashAlg.Value == OID_ECDSA_SHA512.Value;
        }

        /// <summary>
        /// Requires signer.Certificate, a usable private key and cms.ContentInfo.Content. When
        /// silent is true the silent-keyset flag is added, so the key provider must not show any
        /// UI.
        /// </summary>
        public static byte[] ComputeSignature(SignedCms cms, CmsSigner signer, bool silent)
        {
            // Create message signature
            X509Native.CRYPT_SIGN_MESSAGE_PARA parameters = new X509Native.CRYPT_SIGN_MESSAGE_PARA();
            parameters.cbSize = Marshal.SizeOf(parameters);
            // PKCS_7_ASN_ENCODING | X509_ASN_ENCODING
            parameters.dwMsgEncodingType = 0x00010001;
            // Handle is the native certificate context pointer, so the managed certificate must
            // stay alive until signing returns.
            parameters.pSigningCert = signer.Certificate.Handle;
            parameters.HashAlgorithm.pszObjId = signer.DigestAlgorithm.Value;

            // Build certificate chain to pass as parameter (if needed)
            X509Certificate2Collection extraStore = new X509Certificate2Collection();
            X509IncludeOption includeOption = signer.IncludeOption;
            // Every branch ends in default, which appends signer.Certificates. EndCertOnly adds
            // the signer certificate first, while ExcludeRoot and WholeChain add chain elements
            // first.
            switch (includeOption)
            {
                case X509IncludeOption.EndCertOnly:
                    extraStore.Add(signer.Certificate);
                    goto default;
                case X509IncludeOption.ExcludeRoot:
                case X509IncludeOption.WholeChain:
                    X509Chain chain = new X509Chain();
                    try
                    {
                        // Build's return value is not checked. Only a PartialChain flag in the
                        // first status entry aborts, so other status flags such as an expired
                        // element do not stop signing.
                        chain.Build(signer.Certificate);

                        // CERT_E_CHAINING
                        if (chain.ChainStatus.Length > 0 && (chain.ChainStatus[0].Status & X509ChainStatusFlags.PartialChain) != 0)
                        {
                            throw new CryptographicException(unchecked((int)0x800B010A));
                        }

                        int count = chain.ChainElements.Count;

                        // Chain elements run from the end certificate to the root, so dropping the
                        // last one removes the root. For leaf, intermediate and root, count goes
                        // from 3 to 2, and only the leaf and intermediate are added.
                        if (includeOption == X509IncludeOption.ExcludeRoot && count > 0)
                        {
                            count--;
                        }

                        for (int i = 0; i < count; i++)
                        {
                            extraStore.Add(chain.ChainElements[i].Certificate);
                        }
                    }
                    finally
                    {
                        chain.Reset();
                    }
                    goto default;
                case X509IncludeOption.None:
                default:
                    X509Certificate2Enumerator enumerator = signer.Certificates.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        X509Certificate2 current = enumerator.Current;
                        if (current != null)
                            extraStore.Add(current);
                    }
                    break;
            }

            // Sign
            using (UnmanagedAllocator allocator = new UnmanagedAllocator())
            {
                // Marks the following try as a constrained region so the finally that releases the
                // pin runs reliably.
                RuntimeHelpers.PrepareConstrainedRegions();
                // A default handle lets the finally test IsAllocated even if an exception is
                // thrown before the content is pinned.
                GCHandle pin = new GCHandle();
                try
                {
                    parameters.cMsgCert = extraStore.Count;
                    // One pointer-sized slot per collected certificate, each filled with that
                    // certificate's native context pointer.
                    parameters.rgpMsgCert = allocator.Alloc(IntPtr.Size * extraStore.Count);
                    for (int i = 0; i < extraStore.Count; i++)
                    {
                        allocator.StructureToArrayElement(extraStore[i].Handle, parameters.rgpMsgCert, i);
                    }

                    // The attribute count and pointer are set only for a non-empty collection,
                    // otherwise they keep their zero defaults.
                    if (signer.SignedAttributes.Count > 0)
                    {
                        parameters.cAuthAttr = signer.SignedAttributes.Count;
                        parameters.rgAuthAttr = allocateAttributes(allocator, signer.SignedAttributes);
                    }

                    if (signer.UnsignedAttributes.Count > 0)
                    {
                        parameters.cUnauthAttr = signer.UnsignedAttributes.Count;
                        parameters.rgUnauthAttr = allocateAttributes(allocator, signer.UnsignedAttributes);
                    }

                    if (silent)
                        parameters.dwFlags |= X509Native.CRYPT_MESSAGE_SILENT_KEYSET_FLAG;

                    if (signer.SignerIdentifierType == SubjectIdentifierType.SubjectKeyIdentifier)
                        parameters.dwFlags |= X509Native.CRYPT_MESSAGE_KEYID_SIGNER_FLAG;

                    parameters.dwInnerContentType = IntPtr.Zero;

                    byte[] content = cms.ContentInfo.Content;
                    // Pinning keeps the content's address fixed while the native call reads it.
                    // The pin is released in the finally.
                    pin = GCHandle.Alloc(content, GCHandleType.Pinned);
                    IntPtr[] pbToBeSigned = { Marshal.UnsafeAddrOfPinnedArrayElement(content, 0) };
                    int[] cbToBeSigned = { content.Length };

                    // Start with an estimated output size; retry once with the size reported back if it is too small
                    int pcbSignedBlob = content.Length + 16384;
                    // The loop runs at most twice. If the first call fails with the error named
                    // below, pcbSignedBlob already holds the needed size and the buffer is
                    // reallocated. Any other error, or a second failure, throws. For example,
                    // 1,000 bytes of content start with a 17,384-byte buffer.
                    bool firstAttempt = true;
                    byte[] signedContent;
                    while (true)
                    {
                        signedContent = new byte[pcbSignedBlob];
                        // A single content item is signed, so the count is 1 and each array holds
                        // one entry.
                        if (X509Native.CryptSignMessage(
                            ref parameters,
                            false, // fDetachedSignature
                            1,
                            pbToBeSigned,
                            cbToBeSigned,
                            signedContent,
                            ref pcbSignedBlob))
                        {
                            break;
                        }

                        int hr = Marshal.GetLastWin32Error();
                        // ERROR_MORE_DATA
                        if (!firstAttempt || hr != 234)
                        {
                            throw new CryptographicException(hr);
                        }

                        firstAttempt = false;
                    }

                    byte[] buffer = null;
                    // After success pcbSignedBlob holds the real message length. A 17,384-byte
                    // buffer holding a 3,100-byte message is copied into a new 3,100-byte array.
                    if (signedContent.Length == pcbSignedBlob)
                    {
                        buffer = signedContent;
                    }
                    else
                    {
                        // we allocate a buffer big enough to hold the signed message; however, the algorithm used to sign,
                        // determines the final size of the message, it can happen that it turns out to be smaller than
                        // the buffer. Here we trim the unused space at the end of the buffer.
                        buffer = new byte[pcbSignedBlob];
                        Buffer.BlockCopy(signedContent, 0, buffer, 0, buffer.Length);
                    }

                    return buffer;
                }
                finally
                {
                    // Runs whether signing succeeds or throws. The allocator's using block ends
                    // only after this point, so the unmanaged arrays outlive the native call.
                    if (pin.IsAllocated)
                        pin.Free();
                }
            }
        }

        /// <summary>
        /// Builds a contiguous native attribute array in allocator memory. Each attribute's rgValue
        /// points to an array of blobs, and each blob's pbData points to a copy of that value's
        /// RawData. Null or empty input returns IntPtr.Zero, though ComputeSignature calls this
        /// only for non-empty collections.
        /// </summary>
        private static IntPtr allocateAttributes(UnmanagedAllocator allocator, CryptographicAttributeObjectCollection attrCollection)
        {
            if (attrCollection == null || attrCollection.Count == 0)
                return IntPtr.Zero;

            IntPtr pRgAttr = allocator.Alloc(Marshal.SizeOf(typeof(X509Native.CRYPT_ATTRIBUTE)) * attrCollection.Count);

            for (int i = 0; i < attrCollection.Count; i++)
            {
                CryptographicAttributeObject attrObject = attrCollection[i];

                X509Native.CRYPT_ATTRIBUTE attribute = new X509Native.CRYPT_ATTRIBUTE();
                attribute.pszObjId = attrObject.Oid.Value;
                attribute.cValue = attrObject.Values.Count;
                attribute.rgValue = allocator.Alloc(Marshal.SizeOf(typeof(X509Native.CRYPTOAPI_BLOB))* attribute.cValue);

                for (int j = 0; j < attribute.cValue; j++)
                {
                    X509Native.CRYPTOAPI_BLOB blob = new X509Native.CRYPTOAPI_BLOB();
                    blob.cbData = attrObject.Values[j].RawData.Length;
                    blob.pbData = allocator.AllocAndCopy(attrObject.Values[j].RawData);
                    allocator.StructureToArrayElement(blob, attribute.rgValue, j);
                }

                // The attribute is written only after its value blobs are in place, so the stored
                // rgValue already points to filled data.
                allocator.StructureToArrayElement(attribute, pRgAttr, i);
            }

            return pRgAttr;
        }
    }
}
