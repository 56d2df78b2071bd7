/*
 * Builds a SHA-256 content hash, a MinHash signature and a character count for text fed in one or
 * more Process calls. Text is split at whitespace by a Lucene analyser. The words, joined by
 * single spaces as UTF-16 bytes, feed the SHA. SipHash word ids, grouped into sliding shingles,
 * feed the MinHash. Reading ContentHash finalises the SHA, so every Process call must come before
 * it. The version string records the configuration that produced the signature.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using Obrabex.Common.Crypto;
using Lucene.Net.Analysis;

namespace Obrabex.Sdx.DocumentFormat.Hashing
{
    public sealed class MinHasher : IDisposable
    {
        readonly MinHash _mh;
        readonly Guid _sipKey;
        readonly int _shingles;
        HashAlgorithm _sha;
        bool _completed;
        readonly string _ver;
        long _length;
        /// <summary>
        /// Reading this finalises the SHA, so Process throws afterwards. Reading it again returns
        /// the same hash.
        /// </summary>
        public byte[] ContentHash { get { Complete(); return _sha.Hash; } }

        public void Complete()
        {
            if (_completed) { return; }
            _completed = true;
            _sha.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
        }

        public int[] MinHash { get { return _mh.GetValue(); } }
        public string MinHashVersion { get { return _ver; } }
        public long ContentLength { get { return _length; } }

        public MinHasher(MinHasherConfiguration config)
        {
            if (config == null) { throw new ArgumentNullException("config"); }
            _mh = new MinHash(config.MinHashLength, config.SipHashKey);
            _sipKey = config.SipHashKey;
            _shingles = config.Shingles;
            // Configuration ToString encodes shingles, key, signature length and max length, so
            // signatures can only be compared when versions match.
            _ver = config.ToString();
            _sha = CryptoFactory.CreateSHA256();
        }

        /// <summary>
        /// The SHA sees only words, not the original whitespace. A new word sequence starts each
        /// call, so text split across calls hashes as if the calls' words were joined directly.
        /// When `_mh.Count` is zero, the words are not enumerated, so only the length is counted.
        /// </summary>
        public void Process(TextReader text)
        {
            if (_completed) { throw new InvalidOperationException("Processing has been completed"); }
            if (_sha == null) { throw new ObjectDisposedException(GetType().FullName); }

            using (var s = new CountingTextReader(text, true))
            {
                if (_mh.Count > 0)
                {
                    _mh.Add(shingles(wordIds(s, _sha), _shingles));
                }
                _length += s.Length;
            }
        }

        /// <summary>
        /// Lazy: the SHA receives the last buffered bytes only once the sequence is enumerated to
        /// its end.
        /// </summary>
        IEnumerable<ulong> wordIds(TextReader s, HashAlgorithm hash = null)
        {
            var analyser = new Lucene.Net.Analysis.Core.WhitespaceAnalyzer(Lucene.Net.Util.LuceneVersion.LUCENE_48);
            var tokenStream = analyser.GetTokenStream("X", s);
            var termAtt = tokenStream.GetAttribute<Lucene.Net.Analysis.TokenAttributes.ICharTermAttribute>();

            var term = new HashBuffer
            {
                hash = hash,
                buf = hash != null ? new byte[1024] : null,
                bufPos = 0
            };

            int first = 0;
            tokenStream.Reset();
            while (tokenStream.IncrementToken())
            {
                if (term.hash != null)
                {
                    if (first++ > 0) { appendChars(s_space, 1, ref term); }
                    appendChars(termAtt.Buffer, termAtt.Length, ref term);
                }
                yield return Checksums.SipHash_Unicode(termAtt.Buffer, termAtt.Length, _sipKey);
            }
            if (term.hash != null && term.bufPos > 0)
            {
                term.hash.TransformBlock(term.buf, 0, term.bufPos, term.buf, 0);
            }
        }

        /// <summary>
        /// Folds each 64-bit id to 32 bits by XOR of its halves and hashes every full window of
        /// shingleLen ids. With shingleLen 5, seven words give three hashes. Three words give one
        /// hash of the partial window, and no words give one hash of the empty queue.
        /// </summary>
        static IEnumerable<int> shingles(IEnumerable<ulong> src, int shingleLen)
        {
            var q = new Queue<uint>();
            foreach (var t in src)
            {
                q.Enqueue((uint)(t >> 32 ^ t));
                if (q.Count > shingleLen) { q.Dequeue(); }
                if (q.Count == shingleLen)
                {
                    yield return Checksums.Djb2Hash(q);
                }
            }
            if (q.Count != shingleLen)
            {
                yield return Checksums.Djb2Hash(q);
            }
        }

        public void Dispose()
        {
            if (_sha != null)
            {
                _sha.Dispose();
                _sha = null;
            }
        }

        /// <summary>
        /// Writes each int as 4 big-endian bytes; for example, {1} becomes 00 00 00 01.
        /// </summary>
        public static byte[] ToByteArray(int[] minHash)
        {
            if (minHash == null) { return null; }
            var r = new byte[minHash.Length * 4];
            Buffer.BlockCopy(minHash.Select(IPAddress.HostToNetworkOrder).ToArray(), 0, r, 0, r.Length);
            return r;
        }

        /// <summary>
        /// Reverses ToByteArray. A length that is not a multiple of 4 throws, and an empty array
        /// gives an empty result.
        /// </summary>
        public static int[] FromByteArray(byte[] minHash)
        {
            if (minHash == null) { return null; }
            if (minHash.Length % 4 != 0) { throw new ArgumentOutOfRangeException("minHash", "Invalid size of array"); }
            var r = new int[minHash.Length / 4];
            Buffer.BlockCopy(minHash, 0, r, 0, minHash.Length);
            for (var i = 0; i < r.Length; ++i)
            {
                r[i] = IPAddress.NetworkToHostOrder(r[i]);
            }
            return r;
        }

        static readonly char[] s_space = new[] { ' ' };
        struct HashBuffer
        {
            public int bufPos;
            public byte[] buf;
            public HashAlgorithm hash;
        }

        /// <summary>
        /// Batches term bytes into the buffer before hashing (2 bytes per char). With a 1024-byte
        /// buffer at position 1000 and a 20-char term, the 1000 bytes are hashed first and the 40
        /// new bytes start at 0. A term larger than the buffer gets a new buffer of its size plus
        /// 32.
        /// </summary>
        static void appendChars(char[] term, int length, ref HashBuffer d)
        {
            var l = length * 2;
            if (l + d.bufPos <= d.buf.Length)
            {
                Buffer.BlockCopy(term, 0, d.buf, d.bufPos, l);
                d.bufPos += l;
                return;
            }
            if (d.bufPos > 0)
            {
                d.hash.TransformBlock(d.buf, 0, d.bufPos, d.buf, 0);
                d.bufPos = 0;
            }
            if (l > d.buf.Length) { d.buf = new byte[l + 32]; }
            Buffer.BlockCopy(term, 0, d.buf, d.bufPos, l);
            d.bufPos += l;
        }
    }
}
