namespace Obrabex.Sdx.DocumentFormat.Hashing
{
    public class MinHashingResult
    {
        public long ContentLength;
        public byte[] ContentHash;
        public int[] MinHash;
        public string MinHashVersion;
    }

    /// <summary>
    /// Passes every line written through a MinHasher while still writing to the base writer.
    /// </summary>
    public class MinHashingWriter : LineByLineWriter
    {
        readonly MinHasher _th;
        public MinHashingWriter(MinHasherConfiguration config, System.IO.TextWriter baseWriter, bool leaveOpen) : base(baseWriter, leaveOpen)
        {
            _th = new MinHasher(config);
            LineWriter = writer;
        }

        /// <summary>
        /// Closes first so that buffered lines, the unterminated last one too, reach the hasher
        /// before the hash is finalised. After this call the writer can no longer hash new text.
        /// </summary>
        public MinHashingResult GetHashingResult()
        {
            Close();
            return new MinHashingResult
            {
                ContentLength = CharactersWritten,
                ContentHash = _th.ContentHash,
                MinHash = _th.MinHash,
                MinHashVersion = _th.MinHashVersion
            };
        }

        void writer(string val)
        {
            if (val != null)
            {
                _th.Process(new System.IO.StringReader(val));
            }
        }
    }
}
