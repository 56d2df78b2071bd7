using System;

namespace Obrabex.Sdx.Server.Utilities
{
	/// <summary>
	/// Options for the storage. 
	/// </summary>
	[Flags]
	public enum StorageValueTypeOptions
	{
		/// <summary>
		/// No options
		/// </summary>
		None = 0,

		/// <summary>
		/// Encrypted data. We always specify it when we make a data access object.
		/// </summary>
		Encrypted = 1,

		/// <summary>
		/// Volatile data that will not be read beyond tomorrow. We do not protect this data.
		/// </summary>
		Volatile = 2,

		/// <summary>
		/// The data will only ever be stored in the cache
		/// </summary>
		CacheOnly = 4,

		/// <summary>
		/// Allow to use the external cache service to load the data from.
		/// </summary>
		UseExternalCache = 8,

		/// <summary>
		/// The data is compressed using the redaction compressor
		/// </summary>
		Compressed = 0x10,

		/// <summary>
		/// No caching of API data (except in case we have a call error on this data).
		/// </summary>
		NoCache = 0x20,

		/// <summary>
		/// Use the external master key.
		/// </summary>
		ExternalKey = 0x40,

		/// <summary>
		/// Allow seek operations while reading data out of the storage. This will always be limited by cache size.
		/// </summary>
		AllowSeek = Encrypted | 0x80,

		/// <summary>
		/// With integrity check of the data (storing a hash of the data).
		/// </summary>
		Integrity = Encrypted | 0x100,

		/// <summary>
		/// Not expired.
		/// </summary>
		NoExpiration = 0x200
	}
}
