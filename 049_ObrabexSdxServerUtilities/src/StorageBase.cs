/*
 * Holds the shared logic for storage back ends: it maps name extensions to value types, derives
 * expiration periods, and wraps or unwraps value streams with an optional header and encryption.
 * Subclasses supply the find, list, read, create, touch and delete operations, and the public
 * Create overloads all reach InternalCreate with a new progress object. Key lookup for wrapping
 * and unwrapping goes through GetEncryptionKeyCopy, which lets OnGetEncryptionKey handlers act
 * first and then falls back to the configured keyring. The two expiration setters keep the
 * volatile period no longer than the default period whenever a default is set.
 */
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Server.Utilities.Config;
using Obrabex.Sdx.Server.Utilities.Streams;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Obrabex.Sdx.Server.Utilities
{
    public abstract class StorageBase : IStorage, IDisposable
    {
        /// <summary>
        /// Set only when the keychain has an entry for the configured key tag; otherwise it stays
        /// null and keys can come only from event handlers.
        /// </summary>
        readonly IKeyring _storageKeyring;
        /// <summary>
        /// Keyed case-insensitively by each type's Extension; duplicate extensions in the
        /// constructor input make ToDictionary throw.
        /// </summary>
        readonly Dictionary<string, StorageValueType> _knownTypes;
        private TimeSpan? _expiration;
        private TimeSpan? _expirationVolatile;
        readonly TimeSpan? _consistency;
        /// <summary>
        /// Header marker written before the key id by WrapStream and checked first by UnwrapStream.
        /// </summary>
        const uint Magic = 0x4e4500;

        private string _prefix;

        public event EventHandler<StorageGetEncryptionKeyArgs> OnGetEncryptionKey;
        /// <summary>
        /// Handlers may set the key itself or only the key id. If no key results and a keyring
        /// exists, a missing id is filled with the keyring default and a key copy is taken for that
        /// id. The args object is updated in place, so WrapStream reads EncryptionKeyId back for
        /// its header; if no key is found in the end, KeyNotFoundException is thrown.
        /// </summary>
        public void GetEncryptionKeyCopy(StorageGetEncryptionKeyArgs args)
        {
            OnGetEncryptionKey?.Invoke(this, args);
            if (args.EncryptionKey == null && _storageKeyring != null)
            {
                if (!args.EncryptionKeyId.HasValue)
                    args.EncryptionKeyId = _storageKeyring.DefaultKeyId;
                args.EncryptionKey = _storageKeyring.GetKeyCopy(args.EncryptionKeyId.Value);
            }
            if (args.EncryptionKey == null)
                throw new KeyNotFoundException("Storage encryption key is not available");
        }

        protected StorageBase(StorageElement configuration, StorageValueType[] knownTypes, IKeychain keychain, string prefix = null)
        {
            if (keychain != null && keychain.Find(configuration.KeyTag) != null)
                this._storageKeyring = keychain.CreateKeyring(configuration.KeyTag);

            // A null type list gives an empty map, so FindKnownType returns null and CreateKey
            // throws for every name.
            this._knownTypes = (knownTypes ?? new StorageValueType[0]).ToDictionary(x => x.Extension, StringComparer.OrdinalIgnoreCase);
            // Order matters: the default setter fills the still-null volatile period, then the
            // volatile setter clamps it. With default 1 hour and configured volatile 2 hours, the
            // volatile period ends up as 1 hour.
            this.DefaultExpiration = configuration.Expiration;
            this.VolatileExpiration = configuration.VolatileExpiration ?? this.DefaultExpiration;
            this._consistency = configuration.Consistency;
            // The prefix argument is used when NullIfEmpty gives a non-null value; otherwise the
            // configured prefix applies.
            this._prefix = prefix.NullIfEmpty() ?? configuration.Prefix;
        }

        protected virtual void Dispose(bool dispose)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~StorageBase()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Splits at the last dot and keeps the dot in the extension: "report.tar.gz" gives name
        /// "report.tar" and extension ".gz". A name without a dot gets an empty extension, which
        /// resolves only through an Auto entry; an unresolved extension throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public StorageKey CreateKey(string name)
        {
            if (name == null)
                throw new ArgumentNullException("name");
            var pos = name.LastIndexOf('.');
            var realName = name;
            var ext = string.Empty;

            if (pos >= 0)
            {
                realName = name.Substring(0, pos);
                ext = name.Substring(pos);
            }
            StorageValueType? knownType;
            knownType = FindKnownType(ext);
            if (!knownType.HasValue)
                throw new ArgumentOutOfRangeException("name", "Unknown extension: " + ext);
            return new StorageKey(realName, knownType.Value);
        }

        public virtual IEnumerable<StorageValueType> GetKnownTypes()
        {
            return _knownTypes.Values;
        }

        /// <summary>
        /// Dots are trimmed from both ends before the exact lookup, so ".gz" and "gz" match the
        /// same entry. An unknown extension falls back to the Auto entry, if there is one, and
        /// yields a new type with the untrimmed extension and Auto's content type and options. A
        /// null extension, or no Auto entry, gives null.
        /// </summary>
        public virtual StorageValueType? FindKnownType(string extension)
        {
            if (extension == null)
                return null;
            StorageValueType result;
            if (_knownTypes.TryGetValue(extension.Trim('.'), out result))
                return result;
            if (_knownTypes.TryGetValue(StorageValueType.Auto.Extension, out result))
                return new StorageValueType(extension, result.ContentType, result.Options);
            return null;
        }

        public string Prefix {
            get { return _prefix; }
        }

        /// <summary>
        /// A non-null default lowers the volatile period to it when that period is null or longer;
        /// setting null leaves the volatile period unchanged.
        /// </summary>
        public TimeSpan? DefaultExpiration
        {
            get
            {
                return _expiration;
            }
            set
            {
                _expiration = value;
                if (_expiration != null)
                {
                    if (_expirationVolatile == null || _expirationVolatile > _expiration)
                        _expirationVolatile = value;
                }
            }
        }

        /// <summary>
        /// When a default exists, a null or longer value is replaced by the default: with a
        /// 30-minute default, setting 2 hours stores 30 minutes. With no default, the value is
        /// stored as given.
        /// </summary>
        public TimeSpan? VolatileExpiration
        {
            get
            {
                return _expirationVolatile;
            }
            set
            {
                _expirationVolatile = value;
                if (_expiration != null)
                {
                    if (_expirationVolatile == null || _expirationVolatile > _expiration)
                        _expirationVolatile = _expiration;
                }
            }
        }

        public TimeSpan? Consistency
        {
            get
            {
                return _consistency;
            }
        }

        /// <summary>
        /// Non-raw input must start with the magic value and a 32-bit key id, or
        /// InvalidDataException is thrown. The id is resolved through GetEncryptionKeyCopy, the
        /// rest of the stream is read through a SecretStream, and the key copy is disposed once
        /// that stream has been built.
        /// </summary>
        public Stream UnwrapStream(StorageKey key, Stream source)
        {
            if (key.IsRaw)
                return source;
            
            // read header
            var br = new BinaryReader(source);
            var magic = br.ReadInt32();
            if (magic != Magic)
                throw new InvalidDataException(string.Format("Invalid header. Expected: {0} found {1}.", Magic, magic));

            var args = new StorageGetEncryptionKeyArgs { StorageKey = key, EncryptionKeyId = br.ReadInt32() };
            GetEncryptionKeyCopy(args);
            try
            {
                return new SecretStream(source, SecretStreamMode.Read, SecretProtection.Any, args.EncryptionKey);
            }
            finally
            {
                if (args.EncryptionKey != null)
                    args.EncryptionKey.Dispose();
            }
        }

        public Stream WrapStream(StorageKey key, Stream source)
        {
            if (source == null || key == null)
                return source;
            if (key.IsRaw)
                return new StreamLeaveOpen(source);

            var args = new StorageGetEncryptionKeyArgs { StorageKey = key };

            // Only encrypted or compressed keys fetch a key and write the magic and key id header
            // that UnwrapStream expects; Flush sends it to source before any wrapped output.
            if (key.IsEncrypted || key.IsCompressed)
            {
                GetEncryptionKeyCopy(args);

                var bw = new BinaryWriter(source);
                bw.Write(Magic);
                bw.Write(args.EncryptionKeyId.Value);
                bw.Flush();
            }

            var smode = SecretStreamMode.Write;
            if (key.IsCompressed)
            {
                smode = SecretStreamMode.Compress;
            }

            // Seekable or integrity-checked types use a paged stream with 64 KiB pages and
            // integrity as the type options set it. Other types get a SecretStream in write or
            // compress mode over a StreamLeaveOpen wrapper.
            if (key.Type.Options.Has(StorageValueTypeOptions.AllowSeek) || key.Type.Options.Has(StorageValueTypeOptions.Integrity))
            {
                var conf = new EncryptedPagedStreamConfig
                {
                    PageSize = 65536,
                    AlignHeader = 0,
                    Integrity = key.Type.Options.Has(StorageValueTypeOptions.Integrity)
                };
                return new EncryptedPagedStream(source, true, SecretProtection.Any, args.EncryptionKey, conf);
            }
            try
            {
                return new SecretStream(new StreamLeaveOpen(source), smode, SecretProtection.Any, args.EncryptionKey);
            }
            finally
            {
                if (args.EncryptionKey != null)
                    args.EncryptionKey.Dispose();
            }
        }

        /// <summary>
        /// The bool maps to StorageCreateOptions.Overwrite, writeRaw follows key.IsRaw, and each
        /// call starts a new StorageCreateProgress(1).
        /// </summary>
        public bool Create(StorageKey key, Stream valueStream, bool overwrite, Action<IStorageCreateProgress> progress)
        {
            return InternalCreate(key, valueStream, overwrite ? StorageCreateOptions.Overwrite : StorageCreateOptions.None, key.IsRaw, progress, new StorageCreateProgress(1));
        }

        public bool Create(StorageKey key, Stream valueStream, StorageCreateOptions options, Action<IStorageCreateProgress> progress)
        {
            return InternalCreate(key, valueStream, options, key.IsRaw, progress, new StorageCreateProgress(1));
        }

        public bool Create(StorageKey key, Stream valueStream, bool overwrite)
        {
            return Create(key, valueStream, overwrite, null);
        }

        public abstract StorageValueInfo Find(StorageKey id);

        public abstract bool Touch(StorageKey id);

        public abstract Exception[] Delete(StorageKey[] ids, StorageDeleteOptions options);

        /// <summary>
        /// Null keys and keys that cannot expire get null, meaning no expiry; volatile keys get
        /// VolatileExpiration and the rest get DefaultExpiration.
        /// </summary>
        public TimeSpan? GetExpirationPeriod(StorageKey id)
        {
            if (id == null || !id.CanExpire)
                return null;

            if (!id.IsVolatile)
                return DefaultExpiration;

            return VolatileExpiration;
        }

        /// <summary>
        /// Non-UTC times are converted first. With modified 10:00 UTC and a 1-hour period, utcNow
        /// 11:00 gives false because the comparison is strict, while 11:01 gives true. A null
        /// modified time or a null period is never expired.
        /// </summary>
        public bool HasExpired(StorageKey id, DateTime? modified, DateTime utcNow)
        {
            if (modified == null)
                return false;

            var expirationPeriod = GetExpirationPeriod(id);
            if (expirationPeriod == null)
                return false;
            
            if (modified.Value.Kind != DateTimeKind.Utc)
                modified = modified.Value.ToUniversalTime();

            return utcNow > modified.Value + expirationPeriod.Value;
        }

        public abstract IEnumerable<StorageValueInfo> List(StorageListOptions options);

		/// <summary>
		/// Implemented by subclasses; every public Create overload ends up here.
		/// </summary>
		internal abstract bool InternalCreate(StorageKey key, Stream valueStream, StorageCreateOptions options, bool writeRaw, Action<IStorageCreateProgress> progressFunc, StorageCreateProgress progressData);


        public abstract Stream OpenRead(StorageKey key);

        public abstract bool Exists(StorageKey id);
    }
}
