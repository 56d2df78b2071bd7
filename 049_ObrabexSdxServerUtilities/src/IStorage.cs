/*
 * Declares flag enums for create, delete, list and value-status options, a progress view for
 * uploads, and the key-based storage contract. Keys come from CreateKey and are then passed to
 * create, lookup, read, touch and batched delete. Delete takes an array of keys and returns an
 * array of exceptions.
 */
namespace Obrabex.Sdx.Server.Utilities
{
    using System;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// Every member of these flag enums is zero or a power of two, so options combine with bitwise
    /// or, and None or Normal is the empty set.
    /// </summary>
    [Flags]
    public enum StorageCreateOptions
    {
        None = 0,
        Overwrite = 1,
        NoRetries = 2
    }

    [Flags]
    public enum StorageDeleteOptions
    {
        None = 0,
        Quiet = 1,
        Incomplete = 2
    }

    [Flags]
    public enum StorageListOptions
    {
        None = 0,

        Incomplete = 1,
        NoTimeout = 2,
        NaturalOrder = 4,

        Raw = 8
    }

    [Flags]
    public enum StorageValueStatus
    {
        Normal = 0,
        Expired = 1,
        Incomplete = 2
    }

    public interface IStorageCreateProgress
    {
        /// <summary>
        /// InRequest, Position and Length together describe how far an upload has got.
        /// </summary>
        bool InRequest { get; }

        long Position { get; }

        /// <summary>
        /// Length is nullable, so a progress report can give a position even when the total size is
        /// not known.
        /// </summary>
        long? Length { get; }
    }

    public interface IStorage
    {
        StorageKey CreateKey(string name);

        /// <summary>
        /// The options overload can ask for overwrite and no retries together; the other overload
        /// takes overwrite as a plain bool.
        /// </summary>
        bool Create(StorageKey key, Stream valueStream, StorageCreateOptions options, Action<IStorageCreateProgress> progress = null);

        bool Create(StorageKey key, Stream valueStream, bool overwrite, Action<IStorageCreateProgress> progress = null);

        bool Exists(StorageKey key);

        StorageValueInfo Find(StorageKey key);

        Stream OpenRead(StorageKey key);

        bool Touch(StorageKey key);

        Exception[] Delete(StorageKey[] keys, StorageDeleteOptions options);

        IEnumerable<StorageValueInfo> List(StorageListOptions options);

        StorageValueType? FindKnownType(string extension);

        IEnumerable<StorageValueType> GetKnownTypes();

        /// <summary>
        /// Both expirations are nullable TimeSpans, and callers can set them as well as read them.
        /// </summary>
        TimeSpan? DefaultExpiration { get; set; }

        TimeSpan? VolatileExpiration { get; set; }

        event EventHandler<StorageGetEncryptionKeyArgs> OnGetEncryptionKey;
    }
}
