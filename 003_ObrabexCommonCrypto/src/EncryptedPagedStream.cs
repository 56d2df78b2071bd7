using System;
using System.IO;
using System.Security.Cryptography;

namespace Obrabex.Common.Crypto {

	/// <summary>
	/// Stream implementation that encrypts the incoming data and 
	/// also supports seeking inside the encrypted content 
	/// </summary>
	public class EncryptedPagedStream : Stream {

		// Written at the start of every on-disk file.  A stable format
		// marker preceding the version-specific fields (key, page size,
		// pad size); it acts as a strong sync point.
		public const long Magic = 6048847812080190784L;

		private Stream _baseStream;
		private readonly bool _leaveOpen;
		private readonly ISecretStreamKeyProtection _protection;

		private CryptoStreamMode? _initMode = null;
		private bool _header = false;
		private bool _disposed = false;
		private Secret _dek = null;
		private SymmetricAlgorithm _aes = null;

		long _pageNo;
		byte[] _page;
		int _pagePos;
		long _firstPageOffset;
		bool _lastPage;
		int? _pageSize;
		bool _dirty;
		long _baseStreamOffset;
		readonly EncryptedPagedStreamConfig _config;
		bool _canSeek = false;
		bool _canRead = false;
		bool _canWrite = false;
		long? _lengthCache = null;
		bool _readPageBeforeWrite = false;
		long? _assumeReadMagic = null;

		// Fixed invariants (32-byte AES-256 key, AES-block IV, SHA-256 HMAC).
		internal const int KeySize = 32;
		internal const int IvSize = 16;
		internal const int HmacSize = 32;

		// File-header flags.  Stored as a uint32 right after the Protection
		// byte so the set of flags survives both the disk round-trip and
		// the DEK wrap/unwrap cycle.
		[Flags]
		private enum Options : uint {
			None      = 0,
			Integrity = 1 << 0,
		}

		#region constructors
		//---------------------------------------------------

		public EncryptedPagedStream(Stream stream) : this(stream, false, SecretProtection.none, null, null) { }
		public EncryptedPagedStream(Stream stream, bool leaveOpen) : this(stream, leaveOpen, SecretProtection.none, null, null) { }
		public EncryptedPagedStream(Stream stream, SecretProtection protection, Secret extraEntropy) : this(stream, false, protection, extraEntropy, null) { }
		public EncryptedPagedStream(Stream stream, SecretProtection protection, Secret extraEntropy, EncryptedPagedStreamConfig config) : this(stream, false, protection, extraEntropy, config) { }
		public EncryptedPagedStream(Stream stream, bool leaveOpen, SecretProtection protection, Secret extraEntropy) : this(stream, leaveOpen, protection, extraEntropy, null) { }
		public EncryptedPagedStream(Stream stream, bool leaveOpen, SecretProtection protection, Secret extraEntropy, EncryptedPagedStreamConfig config) :
			this(stream, leaveOpen, new SecretStreamKeyProtection(protection, extraEntropy), config) { }


		public EncryptedPagedStream(Stream stream, bool leaveOpen, ISecretStreamKeyProtection protection) : this(stream, leaveOpen, protection, null) { }

		public EncryptedPagedStream(Stream stream, bool leaveOpen, ISecretStreamKeyProtection protection, EncryptedPagedStreamConfig config) {
			_protection = protection ?? new SecretStreamKeyProtection(SecretProtection.none, null);
			_baseStream = stream ?? throw new ArgumentNullException(nameof(stream));
			_baseStreamOffset = 0;
			_leaveOpen = leaveOpen;
			_config = config?.Clone() ?? new EncryptedPagedStreamConfig();

			// A page that is a whole number of AES blocks encrypts to exactly its own length when
			// it is not final.
			if (_config.PageSize % IvSize != 0)
				throw new ArgumentException("Invalid page size. Must be multiple of " + IvSize, nameof(config));
		}
		#endregion

		public Stream BaseStream { get => _baseStream; }

		public override bool CanRead {
			get {
				// The first capability query fixes the stream's mode permanently without touching
				// the header.
				_ = Initialize(null, false);
				return _canRead;
			}
		}

		public override bool CanSeek {
			get {
				_ = Initialize(null, false);
				return _canSeek;
			}
		}
		public override bool CanWrite {
			get {
				_ = Initialize(null, false);
				return _canWrite;
			}
		}

		public override void Flush() {
			if (_baseStream != null) {
				// The last page is left dirty here, because writing it now would mark it
				// non-final. It is written as final only by FlushFinalBlock, Seek or Dispose.
				if (!_lastPage)
					flushDirtyPage(false);
				_baseStream.Flush();
			}
		}

		public void FlushFinalBlock() {
			if (!_dirty) {
				Flush();
				return;
			}
			flushDirtyPage(_lastPage);
			_baseStream.Flush();
		}

		public int PageSize {
			get {
				_ = Initialize(null, true);
				return _page.Length;
			}
		}

		public override int ReadByte() {
			// Fast path: a byte is already buffered in the current page.
			if (_pageSize.HasValue && _pagePos < _pageSize.Value - 1)
				return _page[_pagePos++];
			// Slow path: fall through to Read() which handles page flipping,
			// decryption, and padding stripping correctly.
			return base.ReadByte();
		}

		public override int Read(byte[] buffer, int offset, int count) {
			_ = Initialize(CryptoStreamMode.Read, true);
			if (count == 0)
				return 0;

			int read = 0;

			while (count > 0) {
				if (_pageSize != null) {
					int remaining = _pageSize.Value - _pagePos;
					int n = Math.Min(count, remaining);
					if (n > 0) {
						Buffer.BlockCopy(_page, _pagePos, buffer, offset, n);
						offset += n;
						_pagePos += n;
						count -= n;
						read += n;
					}
					// On the last page, the bytes still buffered are the end of the stream.
					if (count == 0 || _lastPage)
						return read;
				}
				if (_pageSize != null && _pagePos >= _pageSize.GetValueOrDefault()) {
					_pageSize = null;
					_pagePos = 0;
					_pageNo++;
				}
				// Decrypts page _pageNo. After a Seek, _pagePos may already point into the middle
				// of it.
				readPage(true);
			}
			return read;
		}

		public void AssumeReadMagic(long magic) {
			_assumeReadMagic = magic;
		}

		public CryptoStreamMode Initialize(CryptoStreamMode? mode, bool header) {
			if (_disposed)
				throw new ObjectDisposedException(GetType().ToString());

			if (!_initMode.HasValue) {
				try {
					_canSeek = _baseStream.CanSeek;
					_canRead = _baseStream.CanRead;
					_canWrite = _baseStream.CanWrite;
				}
				catch { }

				// If no mode previously selected based on protection or on "mode" parameter
				if (!mode.HasValue) {
					// No protection - read mode
					if (_protection.Protection == SecretProtection.none) {
						_ = Initialize(CryptoStreamMode.Read, header);
						return CryptoStreamMode.Read;
					}

					// With protection - write mode if stream is empty
					else if (_canWrite && _canRead && _canSeek) {
						// A protected stream that can be read, written and seeked decides by the
						// bytes left: any content is read as an existing file, and an empty stream
						// gets a new header.
						return Initialize(_baseStream.Length - _baseStream.Position > 0 ? CryptoStreamMode.Read : CryptoStreamMode.Write, header);
					}
					else if (!_canWrite) {
						_ = Initialize(CryptoStreamMode.Read, header);
						return CryptoStreamMode.Read;
					}
					else if (!_canRead) {
						_ = Initialize(CryptoStreamMode.Write, header);
						return CryptoStreamMode.Write;
					}
					else
						throw new InvalidOperationException("Cannot determine mode. Call Initialize explicitly.");
				}

				_initMode = mode;
			}

			if (!_header & header) {
				try {
					// When the caller has already consumed the 8-byte magic, the header actually
					// starts 8 bytes earlier.
					_firstPageOffset = _baseStream.Position;
					// Detect if this is the magic for incorrectly seeked encrypted files
					if (_assumeReadMagic.HasValue)
						_firstPageOffset -= sizeof(long);
				}
				catch {
					_firstPageOffset = 0;
				}
				_baseStreamOffset = _firstPageOffset;

				if ((_initMode ?? mode) == CryptoStreamMode.Read) {
					byte[] header_buffer = new byte[IvSize];

					// Check magic.  Skip the read if the caller already
					// consumed it to detect "is this an encrypted file?"
					// via AssumeReadMagic — no point re-reading a value
					// we've already compared.
					if (_assumeReadMagic != Magic
						&& BitConverter.ToInt64(readExact(header_buffer, 0, 8), 0) != Magic)
						Secret.ThrowBadDataException();

					int rawProt = _baseStream.ReadByte();
					if (rawProt == -1) throw new EndOfStreamException();
					_baseStreamOffset++;
					SecretProtection headerProt = (SecretProtection)rawProt;

					// adopt protection from content if not preselected
					if (_protection.Protection == SecretProtection.none)
						_protection.Protection = headerProt;
					else if (_protection.Protection != headerProt)
						Secret.ThrowBadDataException();

					Options options = (Options)BitConverter.ToUInt32(readExact(header_buffer, 0, 4), 0);
					// Integrity comes from the file, overriding the caller's config. The config
					// was cloned in the constructor for this reason.
					_config.Integrity = options.HasFlag(Options.Integrity);

					int encKeyLen = BitConverter.ToInt32(readExact(header_buffer, 0, 4), 0);
					// Caps the allocation when a corrupt length field passes the magic check.
					if (encKeyLen < 0 || encKeyLen > 10000)
						Secret.ThrowBadDataException();
					byte[] encryptedKey = readExact(null, 0, encKeyLen);

					int pageSize = BitConverter.ToInt32(readExact(header_buffer, 0, 4), 0);
					// Sanity limits — a flipped bit in data we've already
					// passed the magic + protection checks on would
					// otherwise lead to giant allocations and cryptic EOF.
					if (pageSize < IvSize || pageSize > 256 * 1024 * 1024)
						Secret.ThrowBadDataException();
					_config.PageSize = pageSize;

					int padSize = BitConverter.ToInt32(readExact(header_buffer, 0, 4), 0);
					if (padSize < 0 || padSize > 256 * 1024)
						Secret.ThrowBadDataException();

					byte[] hmacBytes = readExact(null, 0, HmacSize);
					byte[] hmac_input = buildFileHeader(encryptedKey, pageSize, padSize, options);

					using (var dek = _protection.DecryptKey(encryptedKey)) {
						// The DEK is copied before the using block disposes the decrypted key.
						_dek = dek.Copy().Protect();

						if (_config.Integrity) {
							byte[] keyArray = dek.ToArray();
							try {
								using var hmac = CryptoFactory.CreateHMACSHA256();
								hmac.Key = keyArray;
								if (!CryptoUtil.AreEqual(hmacBytes, hmac.ComputeHash(hmac_input)))
									Secret.ThrowBadDataException();
							}
							finally { Secret.Zeroize(keyArray); }
						}
					}

					int headerSize = hmacBytes.Length + hmac_input.Length;

					if (padSize > 0) {
						byte[] pad = readExact(null, 0, padSize);
						// Header padding must be all zero bytes.
						for (int i = 0; i < padSize; i++)
							if (pad[i] != 0)
								Secret.ThrowBadDataException();
						_config.AlignHeader = hmac_input.Length + padSize;
					}
					else
						_config.AlignHeader = 0;

					_firstPageOffset += padSize + headerSize;

					_page = new byte[pageSize];
					_pageNo = 0;
					_pagePos = 0;
					_pageSize = null;
					_lastPage = false;
					_dirty = false;
					// An existing page must be decrypted before the first partial write into it.
					_readPageBeforeWrite = true;
				}
				else {
					// Every new file gets a fresh random DEK. Only its wrapped form is written.
					_dek = Secret.FromRandomBytes(KeySize).Protect();
					_page = new byte[_config.PageSize];

					using (var tmpKey = _dek.Copy().Unprotect()) {
						byte[] keyArray = tmpKey.ToArray();
						try {
							var options = _config.Integrity ? Options.Integrity : Options.None;
							byte[] hmacInput = buildFileHeader(_protection.EncryptKey(tmpKey), _page.Length, 0, options);
							int headerSize = (HmacSize + hmacInput.Length);

							int alignArea = _config.AlignHeader;
							// Rounds the end of the header up to the next multiple of alignArea.
							// Example: header starting at 0, headerSize 100, alignArea 4096 gives
							// (0+100+4095)/4096*4096 - 100 - 0 = 3996 zero bytes.
							long padSize = (alignArea == 0)
								? 0
								: ((_firstPageOffset + headerSize + alignArea - 1) / alignArea * alignArea)
									- headerSize - _firstPageOffset;

							// store headPad
							Buffer.BlockCopy(BitConverter.GetBytes(padSize), 0, hmacInput, hmacInput.Length - 4, 4);

							// The pad size was copied into the header's trailing PadSize field
							// above, so the HMAC computed here covers it.
							byte[] hmac = null;
							using (var hmac256 = CryptoFactory.CreateHMACSHA256()) {
								hmac256.Key = keyArray;
								hmac = hmac256.ComputeHash(hmacInput);
							}

							_baseStream.Write(hmacInput, 0, hmacInput.Length);
							_baseStreamOffset += hmacInput.Length;
							_baseStream.Write(hmac, 0, hmac.Length);
							_baseStreamOffset += hmac.Length;

							if (padSize > 0) {
								_baseStream.Write(new byte[padSize], 0, (int)padSize);
								_baseStreamOffset += (int)padSize;
							}

							_firstPageOffset += padSize + headerSize;
						}
						finally { Secret.Zeroize(keyArray); }
					}

					// A new stream begins with an empty dirty last page, so disposing it without
					// any writes still emits one padding-only final page.
					_dirty = true;
					_pageSize = 0;
					_pageNo = 0;
					_pagePos = 0;
					_lastPage = true;
				}

				_aes = CryptoFactory.CreateAES();
				_aes.Mode = CipherMode.CBC;
				_aes.Padding = PaddingMode.PKCS7;

				_header = true;
			}

			return _initMode.Value;
		}

		public override void Write(byte[] buffer, int offset, int count) {
			_ = Initialize(CryptoStreamMode.Write, true);

			while (count > 0) {
				int toWrite = Math.Min(_page.Length - _pagePos, count);
				if (toWrite <= 0)
					break;
				if (_readPageBeforeWrite) {
					// If the current page is only partially updated, read existing data first
					long currentOffset = _baseStreamOffset;
					// The page is decrypted only if part of it survives the write. A full
					// overwrite reads only enough to learn whether the page is the last one.
					readPage(toWrite < _page.Length);
					setBaseStreamPos(currentOffset);
					_readPageBeforeWrite = false;
				}
				Buffer.BlockCopy(buffer, offset, _page, _pagePos, toWrite);
				offset += toWrite;
				count -= toWrite;
				_pagePos += toWrite;
				_dirty = true;

				// _pageSize tracks the furthest byte written in the page. The cached length
				// changes only when the last page grows.
				if (!_pageSize.HasValue || _pageSize < _pagePos) {
					_pageSize = _pagePos;
					if (_lastPage)
						_lengthCache = _page.Length * _pageNo + _pageSize;
				}

				// A filled page is written as non-final. If it was the last page, the next empty
				// page becomes the dirty last page so that a final page is still written.
				// Otherwise the next page already exists and has to be read before it is changed.
				if (_pagePos == _page.Length) {
					flushDirtyPage(false);
					_pageNo++;
					_pagePos = 0;
					_pageSize = null;

					if (!_lastPage)
						_readPageBeforeWrite = true;
					else
						_dirty = true;
				}
			}
		}

		private void setBaseStreamPos(long pos) {
			if (_baseStreamOffset != pos) {
				_baseStreamOffset = pos;
				_baseStream.Seek(pos, SeekOrigin.Begin);
			}
		}

		public override long Length {
			get {
				if (_lengthCache != null)
					return _lengthCache.Value;

				_ = Initialize(null, true);

				// Assume head and preceding files are really full
				// and try to locate last page based on that
				long expectedEndPage = (_baseStream.Length - _firstPageOffset) / (_config.PageOverheadBytes + _page.Length);
				long tmpPos = Position;
				long currentOffset = _baseStreamOffset;

				// Find last page and set it's length
				Position = expectedEndPage * _page.Length;
				if (!_pageSize.HasValue)
					readPage(true);

				if (!_pageSize.HasValue)
					throw new InvalidDataException();

				_lengthCache = (_pageNo * _page.Length) + _pageSize.Value;

				Position = tmpPos;
				setBaseStreamPos(currentOffset);

				return _lengthCache.Value;
			}
		}

		public override long Position {
			get {
				_ = Initialize(null, true);
				return (_pageNo * _page.Length + _pagePos);
			}
			set {
				_ = Seek(value, SeekOrigin.Begin);
			}
		}

		public override long Seek(long offset, SeekOrigin origin) {
			long new_pos = origin switch {
				SeekOrigin.Begin => offset,
				SeekOrigin.Current => (Position + offset),
				SeekOrigin.End => (Length + offset),
				_ => throw new ArgumentOutOfRangeException(nameof(origin), origin, null),
			};

			if (new_pos < 0)
				throw new ArgumentException("Cannot seek before beginning of the stream", nameof(offset));

			_ = Initialize(null, true);

			if (!_canSeek)
				throw new NotSupportedException();

			long desiredPageNo = new_pos / _page.Length;
			// Example: position 10000 with 4096-byte pages gives page 2, offset 1808.
			_pagePos = (int)(new_pos % _page.Length);

			// Inside the page already loaded, only _pagePos moves.
			if (_pageSize != null && _pageNo == desiredPageNo)
				return new_pos;

			// The old page is written before switching pages, as final only if it is the last
			// page.
			flushDirtyPage(_lastPage);
			_pageSize = null;
			_pageNo = desiredPageNo;
			_readPageBeforeWrite = true;

			return new_pos;
		}

		public override void SetLength(long value) {
			if (Length == value)
				return;

			if (Length < value)
				throw new NotSupportedException("Sparse steams are not supported");

			// Push stream to the new end and update the page length
			long currentPos = Position;
			_ = Seek(value, SeekOrigin.Begin);

			long currentOffset = _baseStreamOffset;
			if (_readPageBeforeWrite) {
				readPage(true);
				setBaseStreamPos(currentOffset);
			}

			// The truncated page becomes the final page, and the base stream is cut right after it
			// is written.
			_pageSize = _pagePos;
			_dirty = true;
			_lastPage = true;
			_lengthCache = (_pageNo * _page.Length) + _pageSize;
			flushDirtyPage(true);

			// Cut extra data
			_baseStream.SetLength(_baseStreamOffset);
			_ = Seek(currentPos, SeekOrigin.Begin);
		}

		public EncryptedPagedStreamConfig Config { get => _config; }

		public SecretProtection Protection { get => _protection.Protection; }

		private byte[] readExact(byte[] buffer, int offset, int count) {
			if (buffer == null)
				buffer = new byte[count];

			int readCount;
			// Loops because Read may return fewer bytes than asked for. Stopping short of count
			// throws.
			while ((readCount = _baseStream.Read(buffer, offset, count)) != 0) {
				offset += readCount;
				count -= readCount;
				_baseStreamOffset += readCount;
			}
			if (count != 0)
				throw new EndOfStreamException();
			return buffer;
		}

		private void readPage(bool complete) {
			byte[] rawPage = new byte[_page.Length + _config.PageOverheadBytes];
			fixOffset();

			int cnt;
			int bufPos = 0;
			// A final page is shorter than a full raw page, so the loop stops at EOF.
			while ((rawPage.Length >= bufPos) && (cnt = _baseStream.Read(rawPage, bufPos, rawPage.Length - bufPos)) != 0) {
				_baseStreamOffset += cnt;
				bufPos += cnt;
			}

			// Fewer bytes than the per-page overhead means there is no page at _pageNo.
			if (bufPos < _config.PageOverheadBytes)
				throw new EndOfStreamException();

			using (var tmpKey = _dek.Copy().Unprotect()) {
				byte[] keyArray = tmpKey.ToArray();
				try {
					byte[] iv = new byte[IvSize];

					Buffer.BlockCopy(rawPage, 0, iv, 0, iv.Length);

					if (_config.Integrity) {
						byte[] pageLastBytes = new byte[HmacSize];
						// The HMAC is the last HmacSize bytes actually read, whether the page is
						// full or short.
						Buffer.BlockCopy(rawPage, bufPos - HmacSize, pageLastBytes, 0, HmacSize);

						using var hmac = CryptoFactory.CreateHMACSHA256();
						hmac.Key = keyArray;
						// The plaintext offset is part of the HMAC input, so a page copied into
						// another slot fails verification.
						long pageOffset = _pageNo * _page.Length;
						// First, assume it is a full page and compute hash for that
						if (CryptoUtil.AreEqual(
							pageLastBytes,
							computePageHeaderHash(hmac, pageOffset, iv, rawPage, IvSize, bufPos - _config.PageOverheadBytes))
						) {
							_lastPage = false;
						}
						// It's not full page - compute for last page
						else {
							// Re-init the HMAC for new computation (recompute the pageOffset value and chain a new hash)
							hmac.Initialize();
							hmac.Key = keyArray;
							// A final page is authenticated with the bitwise complement of its
							// plaintext offset, so the same bytes cannot verify as both a full
							// page and the last page; which check matches decides _lastPage.
							byte[] expected_hmac = computePageHeaderHash(hmac, ~pageOffset, iv, rawPage, IvSize, bufPos - _config.PageOverheadBytes);
							if (CryptoUtil.AreEqual(pageLastBytes, expected_hmac))
								_lastPage = true;
							else
								Secret.ThrowBadDataException();
						}
					}
					else
						_lastPage = (iv[0] & 0x01) != 0;

					// Without complete, only _lastPage is set. _pageSize stays null, so the page
					// is decrypted again when it is needed.
					if (complete) {
						using (ICryptoTransform d = _aes.CreateDecryptor(keyArray, iv)) {
							// Read till buffer is not full; some CFBlockTransforms return less than
							// requested - including 0 - even when not at the end of the stream
							if (!_lastPage) {
								int pos = 0;
								bool hadBlockZeroLength = false;
								int n;
								while (pos < _page.Length) {
									n = d.TransformBlock(rawPage, IvSize + pos, bufPos - _config.PageOverheadBytes - pos, _page, pos);
									pos += n;
									// Since we cannot assume the transform would always return 0 only after EOF,
									// and also since we are reading from memory stream, we do not want to loop infinitely,
									// but actually call it twice to see whether EOF is at that page
									if (n == 0) {
										if (hadBlockZeroLength)
											break;
										hadBlockZeroLength = true;
									}
								}
								_pageSize = pos;
							}
							else {
								// TransformFinalBlock removes the PKCS7 padding, so tmp.Length is
								// the plaintext length of the final page.
								byte[] tmp = d.TransformFinalBlock(rawPage, IvSize, bufPos - _config.PageOverheadBytes);
								Buffer.BlockCopy(tmp, 0, _page, 0, tmp.Length);
								_pageSize = tmp.Length;
							}
						}
						if (_lastPage)
							_lengthCache = (_page.Length * _pageNo) + _pageSize;
					}
					else
						_pageSize = null;
				}
				finally { Secret.Zeroize(keyArray); }
			}

			_dirty = false;
		}

		private long fixOffset() {
			// Each page slot holds the page length plus PageOverheadBytes. Example: first page at
			// 120, 4096-byte pages, 64 bytes overhead puts page 3 at 120 + 3*4160 = 12600.
			long expectedOffset = _firstPageOffset + (_pageNo * (_page.Length + _config.PageOverheadBytes));
			if (_baseStreamOffset != expectedOffset) {
				_baseStreamOffset = expectedOffset;
				_baseStream.Position = expectedOffset;
			}
			return expectedOffset;
		}

		private static byte[] computePageHeaderHash(HMAC hmac, long pageOffset, byte[] iv, byte[] buffer, int offset, int count) {
			// The HMAC input is the offset as 8 bytes in machine byte order, then the IV, then the
			// ciphertext; reader and writer must feed it in this order.
			byte[] temp = BitConverter.GetBytes(pageOffset);

			_ = hmac.TransformBlock(temp, 0, temp.Length, temp, 0);
			_ = hmac.TransformBlock(iv, 0, iv.Length, iv, 0);
			_ = hmac.TransformBlock(buffer, offset, count, buffer, offset);
			hmac.TransformFinalBlock(buffer, offset, 0);

			return hmac.Hash;
		}

		private void flushDirtyPage(bool final) {
			if (!_dirty)
				return;

			using (var tmpKey = _dek.Copy().Unprotect()) {
				byte[] iv = new byte[IvSize];
				byte[] keyArray = tmpKey.ToArray();
				try {
					CryptoFactory.Random.GetBytes(iv);

					// Set or clear the LSB 1 (last page / content finality flag) according to current write state of the stream
					if (!_config.Integrity)
						iv[0] = (byte)((iv[0] & ~0x01) | (final ? 0x01 : 0));

					using ICryptoTransform enc = _aes.CreateEncryptor(keyArray, iv);
					byte[] outBuff;
					if (final)
						outBuff = enc.TransformFinalBlock(_page, 0, _pageSize.GetValueOrDefault());
					else {
						int pos = 0, n;
						// Non-final pages are full, so their ciphertext is exactly one page long
						// with no padding block.
						outBuff = new byte[_page.Length];
						while (pos < _page.Length && (n = enc.TransformBlock(_page, pos, _page.Length - pos, outBuff, pos)) != 0)
							pos += n;
					}

					long pageOffset = _pageNo * _page.Length;
					byte[] outData = new byte[outBuff.Length + _config.PageOverheadBytes]; // Size of IV + CipherText + HMAC
					Buffer.BlockCopy(iv, 0, outData, 0, iv.Length);
					Buffer.BlockCopy(outBuff, 0, outData, iv.Length, outBuff.Length);

					if (_config.Integrity) {
						byte[] hmac;
						using (var hmac256 = CryptoFactory.CreateHMACSHA256()) {
							hmac256.Key = keyArray;
							// The writer uses the same rule: ~pageOffset for the final page,
							// pageOffset for every other page, so the reader can tell the end of
							// the content from the HMAC alone.
							hmac = computePageHeaderHash(hmac256, final ? ~pageOffset : pageOffset, iv, outBuff, 0, outBuff.Length);
						}
						Buffer.BlockCopy(hmac, 0, outData, iv.Length + outBuff.Length, hmac.Length);
					}

					// Moves the base stream to this page's slot, whatever the last read or write
					// left behind.
					_ = fixOffset();
					_baseStream.Write(outData, 0, outData.Length);
					_baseStreamOffset += outData.Length;
				}
				finally {
					Secret.Zeroize(keyArray);
					Secret.Zeroize(iv);
				}
			}

			_dirty = false;
		}

		private byte[] buildFileHeader(byte[] encryptedKey, int pageSize, int padSize, Options options) {
			// [Magic (8)][Protection (1)][Options (4)][KeyLen (4)][Key][PageSize (4)][PadSize (4)]
			// The magic is a fixed sync point — the very first thing any
			// reader checks, so a truncated / zero-prefixed / foreign file
			// gets a sharp rejection rather than being interpreted as a
			// plausible-looking-but-garbage header.
			MemoryStream stream = new();
			stream.Write(BitConverter.GetBytes(Magic), 0, 8);
			stream.WriteByte((byte)_protection.Protection);
			// Narrow uint32 → low 32 bits currently defined via the enum.
			stream.Write(BitConverter.GetBytes((uint)options), 0, 4);
			stream.Write(BitConverter.GetBytes(encryptedKey.Length), 0, 4);
			stream.Write(encryptedKey, 0, encryptedKey.Length);
			stream.Write(BitConverter.GetBytes(pageSize), 0, 4);
			stream.Write(BitConverter.GetBytes(padSize), 0, 4);
			return stream.ToArray();
		}

		protected override void Dispose(bool disposing) {
			try {
				if (disposing) {
					// _disposed is set first, so a second Dispose does not dispose the protection
					// again.
					if (_protection is IDisposable protectionDisposable && !_disposed)
						protectionDisposable.Dispose();
					_disposed = true;
					FlushFinalBlock();

					if (_aes != null) _aes.Dispose();
					_aes = null;
					if (_dek != null) _dek.Dispose();
					_dek = null;

					if (_baseStream != null) {
						try {
							// With leaveOpen set, the base stream is only flushed, because the
							// caller still owns it.
							if (_leaveOpen)
								_baseStream.Flush();
							else
								_baseStream.Dispose();
						}
						catch { }

						_baseStream = null;
					}
				}
			}
			finally {
				base.Dispose(disposing);
			}
		}
	}
}
