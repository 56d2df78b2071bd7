/*
 * Hashes a media stream in one forward pass and stores the full-stream digests on
 * MediaContents.HashInfo. It can also cut the stream into fixed-size upload parts, each with its
 * own MD5. Both CalculateHashes overloads call CalculateHashesAndUploadParts with no part size,
 * and the second one may first prepend a marker built from an address by wrapping the stream in
 * ConcatStreams. createHashes picks hash objects from the flags, toInfo and toPart turn finished
 * digests into records, and every hash object is released through Clear even when hashing throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.ClientServer.CSLib.Extensions
{
    public static class MediaContentsExtensions
    {
        public static void CalculateHashes(this MediaContents @this, Stream stream, DEMHashAlgorithms algorithms, Action<long> progress)
        {
            CalculateHashesAndUploadParts(@this, stream, algorithms, null, progress);
        }

        public static void CalculateHashes(this MediaContents @this, string addbccAddress, Stream stream, DEMHashAlgorithms algorithms, Action<long> progress)
        {
            // The prefix is added only when the address matches this address-shaped pattern and
            // its lowercase form ends with neither "vendor.example" nor ".vendor.example";
            // otherwise the stream is hashed unchanged.
            if (!string.IsNullOrEmpty(addbccAddress) &&
                Regex.Match(addbccAddress, @"[-'\w\._%&={}+#]+@[\w.-]+\.[\w-]{2,}").Success)
            {
                string addbccAddressLowercase = addbccAddress.ToLowerInvariant();
                if (!addbccAddressLowercase.EndsWith("vendor.example") && !addbccAddressLowercase.EndsWith(".vendor.example"))
                {
                    // The bytes "STORAGEID:" + address + ":" are read before the caller's stream,
                    // so every digest covers them too. No part size is passed below, so the
                    // stream's Length, which ConcatStreams does not support, is never queried.
                    stream = new ConcatStreams(new MemoryStream(Encoding.ASCII.GetBytes("STORAGEID:" + addbccAddressLowercase + ":")), stream);
                }
            }

            CalculateHashesAndUploadParts(@this, stream, algorithms, null, progress);
        }

        /// <summary>
        /// Read-only, forward-only stream that returns the bytes of its inner streams one after
        /// another; _n is the index of the inner stream now being read.
        /// </summary>
        private class ConcatStreams : Stream
        {
            private readonly Stream[] _streams;
            private int _n;

            public ConcatStreams(params Stream[] streams)
            {
                _streams = streams;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (_n >= _streams.Length)
                {
                    return 0;
                }

                int total = 0;
                // Keeps reading until the caller's buffer is full or every inner stream is spent,
                // so one call can span the end of one stream and the start of the next; an inner
                // read of 0 moves to the next stream.
                while (count > 0 && _n < _streams.Length)
                {
                    int i = _streams[_n].Read(buffer, offset, count);
                    offset += i;
                    count -= i;
                    total += i;
                    if (i == 0)
                    {
                        ++_n;
                    }
                }

                return total;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }

            public override long Position
            {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void Flush()
            {
            }

            public override bool CanRead
            {
                get { return true; }
            }

            public override bool CanSeek
            {
                get { return false; }
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            public override long Length
            {
                get { throw new NotSupportedException(); }
            }
        }

        public static UploadPart[] CalculateHashesAndUploadParts(this MediaContents @this, Stream stream, DEMHashAlgorithms algorithms, long? uploadPartSize, Action<long> progress)
        {
            // Cleared first, so an early return or a thrown exception leaves no digests from an
            // earlier call.
            @this.HashInfo = null;
            // With no stream, or with no algorithms and no part size, there is nothing to compute
            // and null is returned.
            if (stream == null || (algorithms == DEMHashAlgorithms.None && uploadPartSize == null))
            {
                return null;
            }

            byte[] buffer = new byte[64 * 1024];

            var hashes = new List<HashAlgorithm>();
            var hashesPart = new List<HashAlgorithm>();
            var dhis = new List<HashInfo>();
            var uploadParts = new List<UploadPart>();
            try
            {
                createHashes(algorithms, hashes);
                // Part hashes exist only when the stream is longer than one part, and they are MD5
                // only, so without the Md5 flag no parts are recorded.
                if (uploadPartSize != null && stream.Length > uploadPartSize)
                {
                    createHashes(
                        algorithms &
                        DEMHashAlgorithms.Md5, //Since we only send MD5 check sums to the server for each upload part, we do not want to calculate other type of hash sums in this context.
                        hashesPart);
                }

                long total = 0;
                long offset = 0;
                long chunkSize;
                // Each outer pass reads one part of at most uploadPartSize bytes, in blocks of up
                // to 64 KB, and the loop ends on the first pass that reads nothing. With no part
                // size, the first pass reads the whole stream. Example with 150000 bytes and a
                // part size of 100000: the passes read 65536+34464, then 50000, then 0, giving
                // parts (0, 100000) and (100000, 50000).
                do
                {
                    long maxRead = uploadPartSize ?? Int64.MaxValue;
                    chunkSize = 0;
                    int read = 0;
                    while (maxRead != 0 && (read = stream.Read(buffer, 0, (int)Math.Min(maxRead, buffer.Length))) != 0)
                    {
                        if (progress != null)
                        {
                            // Progress gets the byte count hashed before the current block, so the
                            // final total is not reported here.
                            progress(total);
                        }

                        foreach (var hash in hashes)
                        {
                            hash.TransformBlock(buffer, 0, read, buffer, 0);
                        }

                        foreach (var hashPart in hashesPart)
                        {
                            hashPart.TransformBlock(buffer, 0, read, buffer, 0);
                        }

                        total += read;
                        chunkSize += read;
                        maxRead -= read;
                    }

                    // Each part digest is finished, stored only if this pass read bytes, then
                    // reset with Initialize for the next part; this drops the empty last pass.
                    foreach (var hashPart in hashesPart)
                    {
                        hashPart.TransformFinalBlock(buffer, 0, 0);
                        if (chunkSize != 0)
                        {
                            uploadParts.Add(toPart(hashPart, offset, chunkSize));
                        }

                        hashPart.Initialize();
                    }

                    offset = total;
                } while (chunkSize != 0);

                foreach (var hash in hashes)
                {
                    hash.TransformFinalBlock(buffer, 0, 0);
                    // Inserting at the front reverses creation order, so HashInfo lists SHA256,
                    // SHA1, MD5 for whichever were requested.
                    dhis.Insert(0, toInfo(hash, null, 0/*not set for full file*/));
                }

                @this.HashInfo = dhis.ToArray();
                // Parts are returned, and UploadPartSize set, only when a part size was given and
                // the stream proved longer than it; otherwise the caller gets null and only
                // HashInfo.
                if (uploadPartSize == null || total <= uploadPartSize)
                {
                    return null;
                }

                @this.UploadPartSize = uploadPartSize.Value;
                return uploadParts.ToArray();
            }
            finally
            {
                foreach (var hash in hashes)
                {
                    if (hash != null)
                    {
                        hash.Clear();
                    }
                }

                foreach (var hashPart in hashesPart)
                {
                    if (hashPart != null)
                    {
                        hashPart.Clear();
                    }
                }
            }
        }

        private static UploadPart toPart(HashAlgorithm h, long offset, long chunkSize)
        {
            return new UploadPart()
            {
                Md5Value = h.Hash,
                Offset = offset,
                Size = chunkSize
            };
        }

        /// <summary>
        /// Maps a finished hash object to its flag by runtime type; any type other than MD5, SHA1
        /// or SHA256 is recorded as SHA512.
        /// </summary>
        private static HashInfo toInfo(HashAlgorithm h, long? offset, long chunkSize)
        {
            DEMHashAlgorithms algorithm;
            if (h is MD5)
            {
                algorithm = DEMHashAlgorithms.Md5;
            }
            else if (h is SHA1)
            {
                algorithm = DEMHashAlgorithms.SHA1;
            }
            else if (h is SHA256)
            {
                algorithm = DEMHashAlgorithms.SHA256;
            }
            else
            {
                algorithm = DEMHashAlgorithms.SHA512;
            }

            return new HashInfo
            {
                Algorithm = algorithm,
                Value = h.Hash
            };
        }

        /// <summary>
        /// Adds one new hash object per set flag, in MD5, SHA1, SHA256 order; other flags add
        /// nothing.
        /// </summary>
        private static void createHashes(DEMHashAlgorithms algorithms, IList<HashAlgorithm> hashes)
        {
            if ((algorithms & DEMHashAlgorithms.Md5) != 0)
            {
                hashes.Add(CryptoFactory.CreateMD5());
            }
            if ((algorithms & DEMHashAlgorithms.SHA1) != 0)
            {
                hashes.Add(CryptoFactory.CreateSHA1());
            }
            if ((algorithms & DEMHashAlgorithms.SHA256) != 0)
            {
                hashes.Add(CryptoFactory.CreateSHA256());
            }
        }
    }
}
