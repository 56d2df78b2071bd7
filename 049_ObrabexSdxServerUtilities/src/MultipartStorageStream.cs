/*
 * Stores one logical stream as a series of chunk values plus an XML index value that lists each
 * chunk's key and byte size, and reads it back as a single stream. Create splits a source into
 * chunks and only then writes the index. Open parses the index and builds a stream whose base
 * class pulls data through ReadChunk by chunk name. Delete opens the index to learn the chunk
 * keys, removes those chunks, then removes the index itself.
 */
using Obrabex.Sdx.Server.Utilities.Streams;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Threading;

namespace Obrabex.Sdx.Server.Utilities
{
    public class MultipartStorageStream : ChunkedStreamBase
    {
        public IStorage Storage { get; private set; }
        public IReadOnlyList<KeyValuePair<StorageKey, int>> Chunks { get; private set; }

        /// <summary>
        /// Passes chunk names to the base class as StorageKey.ToString() text, which ReadChunk
        /// turns back into keys through Storage.CreateKey; Chunks keeps the original keys for
        /// Delete.
        /// </summary>
        public MultipartStorageStream(IStorage storage, KeyValuePair<StorageKey, int>[] chunks, int blockSize, int maxCacheSize)
            : base(chunks.Select(x => new KeyValuePair<string, int>(x.Key.ToString(), x.Value)).ToArray(), blockSize, maxCacheSize)
        {
            Chunks = chunks.Select(x => new KeyValuePair<StorageKey, int>(x.Key, x.Value)).ToList();
            Storage = storage;
        }

        public static MultipartStorageStream Open(IStorage storage, StorageKey multipartKey)
        {
            return Open(storage, multipartKey, null, null, 4);
        }

        public static MultipartStorageStream Open(IStorage storage, StorageKey multipartKey, ISparseStreamBlockCache cache, string cacheId, int cacheBlocks = 4)
        {
            using (var stm = storage.OpenRead(multipartKey))
            {
                var doc = XDocument.Load(stm);
                // The index has a multipart root with one chunk element per part, each with name
                // and size attributes, in the form written by Create(storage, multipartKey, parts,
                // overwrite).
                var chunks = doc.Root.Elements("chunk").Select(x => new KeyValuePair<StorageKey, int>(storage.CreateKey((string)x.Attribute("name")), (int)x.Attribute("size"))).ToArray();
                // Block size starts at 64 KiB and grows to the largest chunk. For example, chunks
                // of 100000 and 50000 bytes give a block size of 100000 and, with the default four
                // cache blocks, a cache of 400000 bytes.
                var blockSize = 64 * 1024;
                foreach (var chunk in chunks)
                    if (chunk.Value > blockSize)
                        blockSize = chunk.Value;

                var mpstm = new MultipartStorageStream(storage, chunks, blockSize, blockSize * cacheBlocks);
                if (cache != null)
                    mpstm.SetExternalCache(cache, cacheId);

                return mpstm;
            }
        }

        public static Exception[] Delete(IStorage storage, StorageKey multipartKey, StorageDeleteOptions options = StorageDeleteOptions.None)
        {
            var exs = new List<Exception>();
            using (var stm = MultipartStorageStream.Open(storage, multipartKey))
            {
                // Exceptions returned by both Delete calls are gathered into one array, and the
                // index deletion runs whatever the chunk deletion returned.
                exs.AddRange(storage.Delete(stm.Chunks.Select(x => x.Key).ToArray(), options));
            }

            exs.AddRange(storage.Delete(new StorageKey[] { multipartKey }, options));

            return exs.ToArray();
        }

        public static bool Create(IStorage storage, StorageKey multipartKey, IEnumerable<KeyValuePair<StorageKey, int>> parts, bool overwrite)
        {
            // Write multipart index.
            var indexStm = new MemoryStream();
            new XDocument(
                new XElement("multipart",
                    parts.Select(x =>
                    new XElement("chunk",
                        new XAttribute("name", x.Key.ToString()),
                        new XAttribute("size", x.Value))))).Save(indexStm);

            // Rewinds the freshly written index so storage.Create reads it from its first byte.
            indexStm.Position = 0;
            return storage.Create(multipartKey, indexStm, overwrite, null);
        }

        public static bool Create(Stream source, IStorage storage, StorageKey multipartKey, StorageValueType multipartChunkType, int chunkSize, bool overwrite, CancellationToken cancel = default(CancellationToken))
        {
            var chunkNames = new List<KeyValuePair<StorageKey, int>>();
            try
            {
                int read;
                // Split data into chunks.
                do
                {
                    cancel.ThrowIfCancellationRequested();
                    var buf = new byte[chunkSize];
                    // Looping continues only while a read fills the whole buffer. If ReadBytes
                    // fills it whenever enough data remains, a source of exactly 2 × chunkSize
                    // bytes gives two full chunks and then a zero-length third chunk, since a read
                    // of 0 still passes read >= 0.
                    read = source.ReadBytes(buf, 0, chunkSize, false, cancel);
                    if (read >= 0)
                    {
                        // Chunk keys append a six-digit counter to the index name, so index name
                        // abc gives abc-000000, abc-000001 and so on, all of type
                        // multipartChunkType.
                        var key = new StorageKey(multipartKey.Name + "-" + chunkNames.Count.ToString("000000"), multipartChunkType);
                        // A failed chunk write returns false at once, and the finally block then
                        // deletes the chunks already stored.
                        if (!storage.Create(key, new MemoryStream(buf, 0, read, false), overwrite, null))
                            return false;
                        chunkNames.Add(new KeyValuePair<StorageKey, int>(key, read));
                    }
                }
                while (read == chunkSize);

                // chunkNames is cleared right after the index write, so the finally block does not
                // delete chunks that the index now references.
                var ret = Create(storage, multipartKey, chunkNames, overwrite);

                // Success, don't delete chunks.
                chunkNames.Clear();

                return ret;

            }
            finally
            {
                // On error, delete any chunks created.
                if (chunkNames.Count > 0)
                    storage.Delete(chunkNames.Select(x => x.Key).ToArray(), StorageDeleteOptions.Incomplete | StorageDeleteOptions.Quiet);
            }
        }

        /// <summary>
        /// Opens the chunk again on each call and moves to chunkOffset. It seeks when the stream
        /// allows it; otherwise it reads and discards up to 1024 bytes at a time, so chunkOffset
        /// 2500 takes reads of 1024, 1024 and 452. A chunk shorter than chunkOffset yields 0.
        /// </summary>
        protected override int ReadChunk(string name, int chunkOffset, byte[] buf, int offset, int count)
        {
            var ret = 0;
            using (var src = Storage.OpenRead(Storage.CreateKey(name)))
            {
                if (chunkOffset > 0)
                {
                    if (src.CanSeek)
                    {
                        src.Position = chunkOffset;
                    }
                    else
                    {
                        byte[] minibuf = new byte[1024];
                        int skipped = chunkOffset; int minibufRead;
                        while (skipped > 0)
                        {
                            var readLen = Math.Min(minibuf.Length, skipped);
                            minibufRead = src.Read(minibuf, 0, readLen);
                            if (minibufRead == 0)
                                return 0; // eof
                            skipped -= minibufRead;
                        }
                    }
                }

                int read;
                // Keeps reading until count bytes are copied or the chunk ends, so a result
                // smaller than count means the end of the chunk was reached.
                while (count > 0 && (read = src.Read(buf, offset, count)) != 0)
                {
                    offset += read;
                    count -= read;
                    ret += read;
                }
            }
            return ret;
        }
    }
}
