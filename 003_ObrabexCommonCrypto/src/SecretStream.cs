/*
 * Wraps another stream with AES-256-CBC encryption and optional compression behind the Stream
 * interface, or hands the work to EncryptedPagedStream in paged mode. Nothing is set up at
 * construction; every Read, Write, Flush and seek-related member calls getStream. On first use,
 * getStream either writes a header holding a fresh random key wrapped by the key protection, or
 * reads and checks that header, then picks the stream to forward to. In read mode a paged stream
 * is recognised by its magic and reading moves to EncryptedPagedStream. Writers must end with
 * FlushFinalBlock or Dispose so the compressor trailer and the last padded cipher block reach the
 * output.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace Obrabex.Common.Crypto
{
    public class SecretStream : Stream
    {
        /// <summary>
        /// Builds the compressor or decompressor placed over the crypto stream; getStream passes
        /// leaveOpen as true, so closing the compressor leaves the crypto stream open for its final
        /// block.
        /// </summary>
        public delegate Stream CompressionStreamFactory(Stream baseStream, CompressionMode mode, bool leaveOpen);

        private CryptoStream _crypto;
        private SymmetricAlgorithm _aes;

        private ICryptoTransform _transform;
        private bool _finalBlockFlushed = false;
        private Stream _zipStream;
        private EncryptedPagedStream _paged;
        private Stream _inputStream;

        /// <summary>
        /// Fixed at construction; it sets CanRead and CanWrite and chooses which setup branch
        /// getStream takes.
        /// </summary>
        private readonly SecretStreamMode _mode;
        private ISecretStreamKeyProtection _protection;

        /// <summary>
        /// Guards the one-time setup in getStream; Dispose sets it to true so a later call skips
        /// setup and reaches the ObjectDisposedException check instead of writing a new header.
        /// </summary>
        private bool _initCalled = false;
        /// <summary>
        /// 32 bytes gives AES-256; on reading, an unwrapped key of any other length is rejected.
        /// </summary>
        private const int KeySize = 256 / 8;
        /// <summary>
        /// One AES block; the IV is written in clear right after the magic.
        /// </summary>
        private const int IVSize = 128 / 8;
        /// <summary>
        /// Written as the first eight bytes of every non-paged stream through BitConverter, which
        /// uses the machine's byte order, so writer and reader must share it.
        /// </summary>
        public const Int64 Magic = 786866244568918284L;

        /// <summary>
        /// No protection mode is given here: the reader takes it from the stream header, and
        /// extraEntropy is only used to unwrap the key.
        /// </summary>
        public static SecretStream CreateReader(Stream stream, Secret extraEntropy)
        {
            return new SecretStream(stream, SecretStreamMode.Read, SecretProtection.none, extraEntropy);
        }
        public static SecretStream CreateReader(Stream stream)
        {
            return new SecretStream(stream, SecretStreamMode.Read, SecretProtection.none, null);
        }
        public static SecretStream CreateReader(Stream stream, ISecretStreamKeyProtection protection)
        {
            return new SecretStream(stream, SecretStreamMode.Read, protection);
        }

        public SecretStream(Stream stream, SecretStreamMode mode, SecretProtection protection)
            : this(stream, mode, protection, null)
        {
        }

        public SecretStream(Stream stream, SecretStreamMode mode, SecretProtection protection, Secret extraEntropy)
            : this(stream, mode, new SecretStreamKeyProtection(protection, extraEntropy))
        {
        }

        public SecretStream(Stream stream, SecretStreamMode mode, ISecretStreamKeyProtection protection)
        {
            _mode = mode;
            _inputStream = stream;
            // A null protection becomes one with mode none, which read mode then replaces with the
            // mode stored in the header.
            _protection = protection ?? new SecretStreamKeyProtection(SecretProtection.none);

            // The header records the protection mode and the key is wrapped with it, so writers
            // must name a real mode; none is accepted only for reading.
            if (_protection.Protection == SecretProtection.none && mode != SecretStreamMode.Read)
                throw new ArgumentOutOfRangeException(nameof(protection));
            _initCalled = false;
        }

        private static Stream nativeGzip(Stream baseStream, CompressionMode mode, bool leaveOpen)
        {
            if (mode == CompressionMode.Compress)
                return new GZipStream(baseStream, CompressionLevel.Fastest, leaveOpen);
            else
                return new GZipStream(baseStream, mode, leaveOpen);
        }

        /// <summary>
        /// Process-wide; null means nativeGzip. A change affects every stream set up afterwards,
        /// and a reader needs a factory whose format matches the writer's.
        /// </summary>
        static CompressionStreamFactory s_compressionStreamFactory;

        public static CompressionStreamFactory CompressionFactory
        {
            get
            {
                return s_compressionStreamFactory ?? nativeGzip;
            }
            set
            {
                s_compressionStreamFactory = value;
            }
        }


        /// <summary>
        /// Returns the stream every public member forwards to, building it on first call;
        /// afterwards the paged stream wins, then the compressor, then the crypto stream. If setup
        /// throws, the transform is disposed, the exception rethrown and _initCalled stays false,
        /// so a later call starts setup again from the input's current position.
        /// </summary>
        private Stream getStream()
        {
            if (!_initCalled)
            {
                _aes = CryptoFactory.CreateAES();
                _aes.Mode = CipherMode.CBC;
                _aes.Padding = PaddingMode.PKCS7;
                _transform = null;
                byte[] key = null;
                byte[] iv = null;
                bool zip = false;

                var magicData = BitConverter.GetBytes(Magic);

                try
                {
                    if (_mode == SecretStreamMode.WritePaged)
                    {
                        // No header of this class is written in paged mode; the input and the key
                        // protection go to EncryptedPagedStream.
                        _paged = new EncryptedPagedStream(_inputStream, true, _protection);
                        _paged.Initialize(CryptoStreamMode.Write, true);
                    }
                    else if (_mode == SecretStreamMode.Write || _mode == SecretStreamMode.WriteCompressed)
                    {
                        // Each stream gets a fresh random key and IV; the unprotected forms are
                        // disposed when the block ends and the array copies are zeroed in the
                        // finally below.
                        using (var initkey = Secret.FromRandomBytes(KeySize).Unprotect())
                        using (var initIV = Secret.FromRandomBytes(IVSize).Unprotect())
                        {
                            iv = initIV.ToArray();
                            key = initkey.ToArray();
                            zip = _mode == SecretStreamMode.WriteCompressed;
                            var protected_key = _protection.EncryptKey(initkey);
                            // Clear header layout: 8-byte magic, 16-byte IV, 1-byte protection
                            // mode, 4-byte key length, wrapped key. Example: a 40-byte wrapped key
                            // gives a 69-byte header, 8+16+1+4+40.
                            _inputStream.Write(magicData, 0, magicData.Length);
                            _inputStream.Write(iv, 0, iv.Length);
                            _inputStream.WriteByte((byte)_protection.Protection);
                            _inputStream.Write(BitConverter.GetBytes(protected_key.Length), 0, 4);
                            _inputStream.Write(protected_key, 0, protected_key.Length);
                            _transform = _aes.CreateEncryptor(key, iv);
                            _crypto = new CryptoStream(_inputStream, _transform, CryptoStreamMode.Write);
                            // The first encrypted byte is the compression flag, 1 or 0, so a
                            // reader learns it only after unwrapping the key.
                            _crypto.WriteByte((byte)(zip ? 1 : 0));
                        }
                    }
                    else
                    {
                        var magic = BitConverter.ToInt64(read(magicData.Length), 0);
                        if (magic != Magic)
                        {
                            // The paged magic has already been consumed, so it is handed over
                            // through AssumeReadMagic before the paged reader initialises; the
                            // early return skips the compression step below.
                            if (magic == EncryptedPagedStream.Magic)
                            {
                                _paged = new EncryptedPagedStream(_inputStream, true, _protection);
                                _paged.AssumeReadMagic(magic);
                                _paged.Initialize(CryptoStreamMode.Read, true);
                                _initCalled = true;
                                return _paged;
                            }
                            else
                            {
                                // Any other tag is rejected as bad data.
                                Secret.ThrowBadDataException();
                            }
                        }
                        iv = read(IVSize);
                        var protection = _inputStream.ReadByte();
                        if (protection == -1)
                            throw new EndOfStreamException();
                        var prot = (SecretProtection)protection;
                        // A reader with no preset mode adopts the header's mode by changing the
                        // shared protection object; a reader with a preset mode accepts only a
                        // matching header.
                        if (_protection.Protection == SecretProtection.none)
                            _protection.Protection = prot;
                        else
                        {
                            if (_protection.Protection != prot)
                                Secret.ThrowBadDataException();
                        }

                        var klbytes = BitConverter.ToInt32(read(4), 0);
                        // Bounds the wrapped key length to 0..10000 before allocating, so a
                        // corrupt length field cannot request a huge or negative buffer.
                        if (klbytes < 0 || klbytes > 10000)
                            Secret.ThrowBadDataException();

                        key = read(klbytes);

                        using (var keyt = _protection.DecryptKey(key))
                        {
                            if (keyt.Length != KeySize)
                                Secret.ThrowBadDataException();
                            key = keyt.ToArray();
                            _transform = _aes.CreateDecryptor(key, iv);
                            _crypto = new CryptoStream(_inputStream, _transform, CryptoStreamMode.Read);
                            // Any nonzero flag byte means the payload is compressed.
                            zip = _crypto.ReadByte() != 0;
                        }

                    }
                }
                catch (Exception)
                {
                    if (_transform != null)
                        _transform.Dispose();
                    throw;
                }
                finally
                {
                    // Runs on success and failure: the transform already holds the key, so the
                    // local key and IV arrays are wiped; if unwrapping throws, key still holds the
                    // wrapped bytes, and those are wiped instead.
                    if (iv != null)
                        Secret.Zeroize(iv);
                    if (key != null)
                        Secret.Zeroize(key);
                }

                // The compressor sits above the crypto stream, so data is compressed before it is
                // encrypted and decrypted before it is decompressed.
                if (zip)
                    _zipStream = CompressionFactory(_crypto, _mode == SecretStreamMode.Read ? CompressionMode.Decompress : CompressionMode.Compress, true);

                _initCalled = true;
            }

            // After Dispose both are null, so any further use ends here.
            if (_crypto == null && _paged == null)
                throw new ObjectDisposedException(GetType().Name);
            if (_paged != null)
                return _paged;
            if (_zipStream != null)
                return _zipStream;
            else
                return _crypto;
        }


        /// <summary>
        /// Reads exactly the requested count or throws EndOfStreamException, looping because
        /// Stream.Read may return fewer bytes. Example: asking for 16 with reads of 10 then 6
        /// leaves bytes at 0, and the next call asks for zero bytes and returns 0; if the input
        /// ends after 10, bytes stays 6 and the exception is thrown.
        /// </summary>
        private byte[] read(int bytes)
        {
            var rb = new byte[bytes];
            int j = 0;
            int n = 0;
            while ((j = _inputStream.Read(rb, n, bytes)) != 0)
            {
                n += j;
                bytes -= j;
            }
            if (bytes != 0)
                throw new EndOfStreamException();
            return rb;
        }

        public override bool CanRead
        {
            get
            {
                // Answered from the mode alone, without setting the stream up.
                return _mode == SecretStreamMode.Read;
            }
        }

        public override bool CanSeek
        {
            get
            {
                // Triggers setup, which in read mode consumes the header, because only a paged
                // stream can report seeking.
                getStream();
                if (_paged != null)
                    return _paged.CanSeek;
                return false;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return _mode != SecretStreamMode.Read;
            }
        }

        public override void Flush()
        {
            getStream().Flush();
        }

        /// <summary>
        /// Call once after the last write. The final block is also written by Dispose unless this
        /// flag is already set.
        /// </summary>
        public void FlushFinalBlock()
        {
            getStream().Flush();
            if (_zipStream != null)
            {
                // The compressor is closed first so its remaining output and trailer reach the
                // crypto stream before the final block is written.
                _zipStream.Close();
                _zipStream = null;
            }
            if (_paged != null)
                _paged.FlushFinalBlock();
            if (_crypto != null)
                _crypto.FlushFinalBlock();
            _finalBlockFlushed = true;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return getStream().Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            getStream().Write(buffer, offset, count);
        }

        public override void WriteByte(byte value)
        {
            getStream().WriteByte(value);
        }
        public override int ReadByte()
        {
            return getStream().ReadByte();
        }

        /// <summary>
        /// Order matters: the compressor is closed first, then a writer's final block is written,
        /// then the paged and crypto streams are released, and last the key protection.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    if (_zipStream != null)
                    {
                        _zipStream.Close();
                        _zipStream = null;
                    }

                    // FlushFinalBlock calls getStream, so a writer that never wrote is still set
                    // up here and its output gets a full header and an empty payload.
                    if (!_finalBlockFlushed && _mode != SecretStreamMode.Read)
                        FlushFinalBlock();

                    if (_paged != null)
                    {
                        _paged.Dispose();
                        _paged = null;
                    }

                    // A CryptoStream built without leaveOpen closes the input itself, so a
                    // successful Close clears this flag; with no crypto stream, as in paged mode,
                    // or a failed Close, the input is closed directly below.
                    bool closed = true;
                    // Flush and close the CryptoStream
                    if (_crypto != null)
                    {
                        try
                        {
                            _crypto.Close();
                            closed = false;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    _crypto = null;
                    if (_transform != null)
                        _transform.Dispose();
                    _transform = null;
                    if (_aes != null)
                        _aes = null;
                    _aes = null;
                    // The stream disposes the key protection, including one passed in by the
                    // caller.
                    if (_protection is IDisposable)
                        ((IDisposable)_protection).Dispose();
                    _initCalled = true;

                    if (closed && _inputStream != null)
                    {
                        try
                        {
                            _inputStream.Close();
                        }
                        catch
                        {
                        }
                        _inputStream = null;
                    }

                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Only paged streams report a length; the plain format is a forward-only cipher stream.
        /// </summary>
        public override long Length
        {
            get
            {
                getStream();
                if (_paged != null)
                {
                    return _paged.Length;
                }
                else
                    throw new NotSupportedException();
            }
        }

        public override long Position
        {
            get
            {
                getStream();
                if (_paged != null)
                {
                    return _paged.Position;
                }
                else
                    throw new NotSupportedException();
            }
            set
            {
                getStream();
                if (_paged != null)
                {
                    _paged.Position = value;
                }
                else
                    throw new NotSupportedException();
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            getStream();
            if (_paged != null)
            {
                return _paged.Seek(offset, origin);
            }
            else
                throw new NotSupportedException();
        }

        /// <summary>
        /// Only a writable paged stream can change its length.
        /// </summary>
        public override void SetLength(long value)
        {
            getStream();
            if (_paged != null && _mode != SecretStreamMode.Read)
            {
                _paged.SetLength(value);
                return;
            }
            throw new NotSupportedException();
        }
    }
}
