/*
 * Stores keyed values as block blobs in one Azure Storage container. The constructor builds the
 * account, client and container reference once, from configuration plus a key taken from the
 * keychain or decrypted through it. Each storage key maps to a blob path made of the optional
 * prefix, one folder per leading character of the key name up to the configured level count, and
 * the key text. Raw methods instead use the caller's path with only the prefix added. Reads go
 * through a SparseStream over a read-only SAS URL. Writes go through create, which creates the
 * container on first use and reports progress through ProgressStream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

using Obrabex.Common.Crypto;
using Obrabex.Sdx.Server.Utilities.Streams;

using MA = Microsoft.WindowsAzure.Storage;
using WA = Microsoft.WindowsAzure.Storage.Blob;

namespace Obrabex.Sdx.Server.Utilities
{
	/// <summary>
	/// Uses the inherited Prefix, HasExpired, FindKnownType, WrapStream and UnwrapStream; this
	/// class supplies only the blob I/O, path layout and error mapping.
	/// </summary>
	internal class StorageAzure : StorageBase, IRawStorage, IAzureStorage
	{
		#region Fields

		private readonly ISparseStreamBlockCache _cache;
		/// <summary>
		/// Count of leading key-name characters that getFilePath turns into folders; AzureLevels
		/// overrides the general Levels setting when present.
		/// </summary>
		private readonly int _levels;
		private readonly TimeSpan _timeout;
		private readonly WA.CloudBlobClient _bc;
		private readonly WA.CloudBlobContainer _container;
		/// <summary>
		/// Set after the first CreateIfNotExists in create, so later uploads skip that extra
		/// request.
		/// </summary>
		private bool _containerExists;
		private readonly MA.CloudStorageAccount _csa;

		#endregion

		#region Public Constructors and Destructors

		public StorageAzure(Obrabex.Sdx.Server.Utilities.Config.StorageElement configuration, StorageValueType[] knownTypes, IKeychain keychain, ISparseStreamBlockCache cache, String prefix = null)
			: base(configuration, knownTypes, keychain, prefix)
		{
			String container = configuration.AzureContainer;

			_levels = (configuration.AzureLevels ?? configuration.Levels);
			_timeout = (configuration.Timeout);
			_cache = cache;

			string key = configuration.AzureAccountKey;
			bool ssl = configuration.AzureUseSsl;

			string ubase = configuration.AzureUrlBase;
			if (ubase.StartsWith("http://"))
			{
				ssl = false;
				ubase = ubase.Substring("http://".Length);
			}
			if (ubase.StartsWith("https://"))
			{
				ssl = true;
				ubase = ubase.Substring("https://".Length);
			}

			string name = configuration.AzureAccountName;
			Secret secret = null;

			// With no configured key but an account name, the secret comes from the keychain entry
			// 'Azure:<name>', falling back to '<name>'; otherwise the configured key is parsed as
			// Secret XML when there is no keychain, or decrypted through the keychain.
			if (key.IsNullOrEmpty() && (!name.IsNullOrEmpty()))
			{
				KeychainEntry centry = (keychain.Find("Azure:" + name) ?? keychain.Find(name));
				if (centry == null)
				{
					throw new ArgumentOutOfRangeException("configuration", "Secret matching 'Azure:" + name + "' or '" + name + "' was not found");
				}
				secret = centry.GetKeyCopy();
			}
			else if (keychain == null)
			{
				secret = Secret.FromXmlString(key);
			}
			else
			{
				secret = keychain.DecryptKeyValue(key);
			}

			// When the unprotected secret is exactly 176 bytes long, those bytes are read as
			// Base64 text and decoded to get the key bytes.
			byte[] unprotectedData = secret.Unprotect().ToArray();
			if (unprotectedData.Length == 176)
			{
				unprotectedData = Convert.FromBase64String(secret.Unprotect().ToUnprotectedString());
			}

			// A dotted name such as 'acct.x' becomes the host label 'acct.x.blob.<suffix>', one
			// endpoint shared by all four services, while only 'acct' is the credential account
			// name; the suffix core.windows.net is replaced by storage.azure.net here.
			string[] push = name.Split('.');
			MA.CloudStorageAccount csa;
			if (push.Length > 1)
			{
				MA.StorageUri suri = new MA.StorageUri(new UriBuilder { Scheme = ssl ? "https" : "http", Host = string.Format("{0}.blob.{1}", name, ubase == "core.windows.net" ? "storage.azure.net" : ubase) }.Uri);
				csa = new MA.CloudStorageAccount(new MA.Auth.StorageCredentials(push[0], unprotectedData), suri, suri, suri, suri);
			}
			else
			{
				// Undotted names use the standard endpoints derived from the suffix and scheme.
				csa = new MA.CloudStorageAccount(new MA.Auth.StorageCredentials(name, unprotectedData), ubase, ssl);
			}

			_csa = csa;
			WA.CloudBlobClient bc = _bc = csa.CreateCloudBlobClient();
			// Every request from this client gets the configured server timeout, and uploads above
			// AzureChunk bytes are sent in blocks rather than one put.
			bc.DefaultRequestOptions.ServerTimeout = _timeout;
			bc.DefaultRequestOptions.SingleBlobUploadThresholdInBytes = configuration.AzureChunk;
			// Only a reference is created here; the container itself is created on the first
			// upload.
			_container = bc.GetContainerReference(container);
		}

		public string AccountName
		{
			get
			{
				return _bc.Credentials.AccountName;
			}
		}

		/// <summary>
		/// Builds the store with no known types, no cache and no prefix.
		/// </summary>
		public StorageAzure(Obrabex.Sdx.Server.Utilities.Config.StorageElement configuration, IKeychain keychain)
			: this(configuration, null, keychain, null, null)
		{
		}

		#endregion

		#region IStorageBackend Members

		/// <summary>
		/// Null ids return null. For types that use the external cache, the cache entries are
		/// cleared before the blobs are deleted; the result array comes from delete.
		/// </summary>
		public override Exception[] Delete(StorageKey[] ids, StorageDeleteOptions options)
		{
			if (ids == null) return null;
			string[] paths = ids.Select(getFilePath).ToArray();

			foreach (StorageKey key in ids)
			{
				if ((_cache != null) && ((key.Type.Options & StorageValueTypeOptions.UseExternalCache) != 0))
				{
					_cache.SetBlob(null, getCacheKey(key), null);
				}
			}

			return delete(paths, options);
		}

		public override bool Exists(StorageKey id)
		{
			return exists(id);
		}

		/// <summary>
		/// Opens the sparse stream only to read its metadata; a stream Length of -1 means the
		/// length is unknown and gives a null Length.
		/// </summary>
		public override StorageValueInfo Find(StorageKey key)
		{
			try
			{
				using(Stream body = openStream(key))
				{
					long l = body.Length;

					StorageValueInfo info = new StorageValueInfo() { Key = key, Length = (l == -1 ? null : (long?)l) };

					// Status, write time and hash are set only when the stream exposes a
					// last-write time.
					IExtraSparseStreamProperties ssb = body as IExtraSparseStreamProperties;
					if (ssb != null)
					{
						DateTime? lmod = ssb.LastWriteTimeUtc;
						if (lmod != null)
						{
							info.Status = HasExpired(key, lmod, DateTime.UtcNow) ? StorageValueStatus.Expired : StorageValueStatus.OK;
							info.LastWriteAtUtc = lmod;

							// For raw keys, an ETag of exactly 32 hex characters after removing
							// quotes becomes a 16-byte hash; any other length leaves Hash null.
							String etag = (ssb.ETag ?? String.Empty).Trim('"');
							if ((etag != null) && (etag.Length == 32) && (key.IsRaw))
							{
								info.Hash = CryptoUtil.FromHex(etag);
							}
						}
					}
					return info;
				}
			}
			catch(Exception ex)
			{
				Exception newex = translateException(ex);
				// A missing blob returns null instead of throwing; an exception left unchanged by
				// translation is rethrown with its original stack.
				if (newex is FileNotFoundException) return null;
				if (ReferenceEquals(newex, ex)) throw;
				throw newex;
			}
		}

		/// <summary>
		/// Keeps blobs whose extension is a known type and whose base name parses as a StorageKey.
		/// Without Raw, only blobs at exactly the getFilePath location are returned, so a key
		/// stored at another folder depth is skipped; Raw returns those too, each wrapped with its
		/// RawFileInfo.
		/// </summary>
		public override IEnumerable<StorageValueInfo> List(StorageListOptions options)
		{
			DateTime now = DateTime.UtcNow;

			bool raw = ((options & StorageListOptions.Raw) != 0);
			foreach (RawFileInfo info in RawList())
			{
				if (!info.Name.EndsWith("/"))
				{
					StorageValueType? valueType = FindKnownType(Path.GetExtension(info.Name));
					StorageKey sk;
					if (valueType.HasValue && StorageKey.TryParse(Path.GetFileNameWithoutExtension(info.Name), valueType.Value, out sk))
					{
						if (raw || getFilePath(sk) == info.Name)
						{
							StorageValueInfo svi = raw ? new StorageValueInfoRaw() { RawFileInfo = info } : new StorageValueInfo();
							svi.Key = sk;
							svi.Status = HasExpired(sk, info.Modified, now) ? StorageValueStatus.Expired : StorageValueStatus.OK;
							svi.Length = info.Size;
							svi.LastWriteAtUtc = info.Modified;
							// Applies the same 32-character ETag-to-hash rule as Find, for raw
							// keys only.
							if ((info.Etag != null) && (info.Etag.Length == 32) && (sk.IsRaw))
							{
								svi.Hash = CryptoUtil.FromHex(info.Etag);
							}
							yield return svi;
						}
					}
				}
			}
		}

		public override String ToString()
		{
			return String.Format("AzureStorage(url='{0}', bucket='{1}', levels='{2}', prefix='{3}')", _bc.BaseUri, _container.Name, _levels, Prefix);
		}

		/// <summary>
		/// Builds an account SAS for the Table service only, with every listed permission on
		/// service, container and object resources. The table host is made by swapping '.blob.' for
		/// '.table.', so acct.blob.core.windows.net becomes acct.table.core.windows.net; the URI
		/// has no path.
		/// </summary>
		public Uri GetTableSas(DateTime? expiration)
		{
			MA.CloudStorageAccount csa = _csa;

			// The leading '?' is trimmed because UriBuilder adds its own when Query is set.
			string sas = csa.GetSharedAccessSignature(new MA.SharedAccessAccountPolicy
			{
				Services = MA.SharedAccessAccountServices.Table,
				Permissions = MA.SharedAccessAccountPermissions.Read | MA.SharedAccessAccountPermissions.Write | MA.SharedAccessAccountPermissions.Delete | MA.SharedAccessAccountPermissions.List | MA.SharedAccessAccountPermissions.Add | MA.SharedAccessAccountPermissions.Create | MA.SharedAccessAccountPermissions.Update | MA.SharedAccessAccountPermissions.ProcessMessages,
				SharedAccessExpiryTime = expiration,
				ResourceTypes = MA.SharedAccessAccountResourceTypes.Container | MA.SharedAccessAccountResourceTypes.Service | MA.SharedAccessAccountResourceTypes.Object,
			}).TrimStart('?');

			return new UriBuilder
			{
				Scheme = _csa.BlobEndpoint.Scheme,
				Host = _csa.BlobEndpoint.Host.Replace(".blob.", ".table.", StringComparison.OrdinalIgnoreCase),
				Query = sas
			}.Uri;
		}

		/// <summary>
		/// Refreshes the blob's last-modified time by writing its metadata back; returns false when
		/// the blob does not exist.
		/// </summary>
		public override bool Touch(StorageKey id)
		{
			try
			{
				WA.CloudBlockBlob blob = _container.GetBlockBlobReference(getFilePath(id));

				// Loading the current metadata first means SetMetadata writes the same values back
				// instead of an empty set.
				blob.FetchAttributes();
				blob.SetMetadata();

				return true;
			}
			catch(Exception ex)
			{
				Exception newex = translateException(ex);
				if (newex is FileNotFoundException) return false;
				if (ReferenceEquals(newex, ex)) throw;
				throw newex;
			}
		}

		#endregion

		#region StorageBase override methods

		internal override bool InternalCreate(StorageKey key, Stream valueStream, StorageCreateOptions options, bool writeRaw, Action<IStorageCreateProgress> progressFunc, StorageCreateProgress progressData)
		{
			return InternalCreate(key, valueStream, options, writeRaw, progressFunc, progressData, null);
		}

		/// <summary>
		/// Without Overwrite, an existing blob makes this return false. Raw data with no callback
		/// streams straight to the blob. Any other content is staged in a TempStream, encoded by
		/// WrapStream unless writeRaw is set, then uploaded and replayed to rawCallback from
		/// position 0. The cache entry is cleared afterwards, whether or not the write succeeded.
		/// </summary>
		internal bool InternalCreate(StorageKey key, Stream valueStream, StorageCreateOptions options, bool writeRaw, Action<IStorageCreateProgress> progressFunc, StorageCreateProgress progressData, Action<Stream, byte[]> rawCallback)
		{
			bool created = false;
			try
			{
				if ((!options.Has(StorageCreateOptions.Overwrite)) && exists(key))
				{
					return false;
				}

				// A raw key takes this direct path even when writeRaw is false, so its content is
				// never wrapped.
				if ((writeRaw || key.IsRaw) && (rawCallback == null))
				{
					Upload(key, valueStream, progressFunc, progressData, null);
				}
				else
				{
					using(TempStream tempStream = new TempStream(256 * 1024))
					{
						// Set before staging, so any later failure deletes the partly written
						// blob; the direct path leaves it false and has no cleanup.
						created = true;

						byte[] hash;

						if (writeRaw)
						{
							valueStream.CopyTo(tempStream);
						}
						else
						{
							// Disposing the wrapper before the rewind pushes its last bytes into
							// tempStream.
							using(Stream cryptoStream = WrapStream(key, tempStream))
							{
								valueStream.CopyTo(cryptoStream);
							}
						}
						tempStream.Position = 0;
						hash = Upload(key, tempStream, progressFunc, progressData, null);
						tempStream.Position = 0;

						if (rawCallback != null)
						{
							rawCallback(tempStream, hash);
						}
					}
				}
				return true;
			}
			catch(Exception ex)
			{
				try
				{
					// Cleanup is best effort, and its errors are swallowed so the original
					// exception is the one that surfaces.
					if (created) Delete(new StorageKey[] { key }, StorageDeleteOptions.Quiet | StorageDeleteOptions.Incomplete);
				}
				catch
				{
				}

				Exception newex = translateException(ex);
				if (ReferenceEquals(newex, ex)) throw;
				throw newex;
			}
			finally
			{
				if ((_cache != null) && ((key.Type.Options & StorageValueTypeOptions.UseExternalCache) != 0))
				{
					_cache.SetBlob(null, getCacheKey(key), null);
				}
			}
		}

		/// <summary>
		/// Opens the blob's sparse stream and passes it to UnwrapStream; the caller disposes the
		/// stream it gets back.
		/// </summary>
		public override Stream OpenRead(StorageKey key)
		{
			try
			{
				Stream body = openStream(key);
				return UnwrapStream(key, body);
			}
			catch(Exception ex)
			{
				Exception newex = translateException(ex);
				if (ReferenceEquals(newex, ex)) throw;
				throw newex;
			}
		}

		#endregion

		#region IRawStorage Members

		/// <summary>
		/// Raw paths are relative to the prefix, so prefix 'p/' and path 'a.bin' address 'p/a.bin',
		/// with no folder levels added.
		/// </summary>
		public Stream RawOpenRead(String path)
		{
			return openRead(addPrefix(path));
		}

		public bool RawExists(String path)
		{
			return exists(addPrefix(path));
		}

		public void RawCreate(String path, String contentType, Stream input, Action<IStorageCreateProgress> progressFunc, byte[] md5Hash)
		{
			// Each call gets a new progress object with multiplier 1.
			create(addPrefix(path), contentType, input, progressFunc, new StorageCreateProgress(1), md5Hash);
		}

		/// <summary>
		/// Returns the blob's plain URL with user info cleared; it carries no SAS token.
		/// </summary>
		public string GetRawUrl(string path)
		{
			path = addPrefix(path);
			Uri uri = _container.GetBlobReference(path).Uri;
			UriBuilder ub = new UriBuilder(uri)
			{
				UserName = null,
				Password = null,
			};
			return ub.Uri.AbsoluteUri;
		}

		/// <summary>
		/// Returns one result per entry of paths, in the same order.
		/// </summary>
		public Exception[] RawDelete(String[] paths, StorageDeleteOptions options)
		{
			return delete(paths.Select(x => addPrefix(x)).ToArray(), options);
		}

		public IEnumerable<RawFileInfo> RawList()
		{
			// Prefix search
			string search = null;
			// The trailing '/' keeps the search inside the prefix folder, so prefix 'data' does
			// not also match 'database/...'.
			if (!Prefix.IsNullOrEmpty())
			{
				search = Prefix.TrimEnd('/') + "/";
			}

			// The flat listing descends into all nested folders; only block blobs are returned,
			// and names ending in '/' are dropped.
			foreach(MA.Blob.IListBlobItem item in _container.ListBlobs(search, true, WA.BlobListingDetails.Metadata))
			{
				WA.CloudBlockBlob cbb = item as WA.CloudBlockBlob;
				if (cbb != null)
				{
					// A blob with no last-modified time gets DateTimeOffset.MinValue as UTC.
					RawFileInfo fi = new RawFileInfo { Name = cbb.Name, Modified = (cbb.Properties.LastModified ?? DateTimeOffset.MinValue).UtcDateTime, Size = cbb.Properties.Length, Etag = cbb.Properties.ETag };
					if (!fi.Name.EndsWith("/"))
					{
						yield return fi;
					}
				}
			}
		}

		#endregion

		#region StorageAzure Methods

		// Actual delete - used by Delete and RawDelete
		private Exception[] delete(string[] paths, StorageDeleteOptions options)
		{
			if (paths == null) return null;

			bool quiet = ((options & StorageDeleteOptions.Quiet) != 0);
			// Quiet returns null; otherwise slot i holds the translated error for paths[i], or
			// null if that delete succeeded or the blob was absent.
			Exception[] res = quiet ? null : new Exception[paths.Length];

			for (int index = 0; index < paths.Length; index++)
			{
				string path = paths[index];

				try
				{
					_container.GetBlockBlobReference(path).DeleteIfExists();
				}
				catch(Exception ex)
				{
					// Fatal runtime exceptions are rethrown rather than recorded.
					if (ex is System.Threading.ThreadAbortException ||
						ex is StackOverflowException ||
						ex is OutOfMemoryException) throw;

					if (!quiet)
					{
						res[index] = translateException(ex);
					}
				}
			}
			return res;
		}

		private Stream openRead(string path)
		{
			WA.CloudBlockBlob cbb = _container.GetBlockBlobReference(path);
			// The URL carries a read-only SAS valid for 24 hours, so the sparse stream can read
			// without the account key.
			String url = cbb.Uri.AbsoluteUri + cbb.GetSharedAccessSignature(new WA.SharedAccessBlobPolicy { Permissions = WA.SharedAccessBlobPermissions.Read, SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddHours(24) });
			var ss = new SparseStream(url, url, 262144, 1048576L, null, null);
			ss.TranslateExceptions = true;
			return ss;
		}

		private Stream openStream(StorageKey key)
		{
			Stream body = openRead(getFilePath(key));

			// The cache key is 'Azure:' + base URI + '/' + container + '/' + prefix + key text,
			// the same as getCacheKey builds. Delete and InternalCreate therefore clear the same
			// entries this read fills.
			if ((_cache != null) && ((key.Type.Options & StorageValueTypeOptions.UseExternalCache) != 0) && (body is SparseStream))
			{
				String prefix = "Azure:" + (_bc.BaseUri == null ? null : _bc.BaseUri.ToString()) + "/" + _container.Name + "/" + Prefix;

				((SparseStreamBase)(SparseStream)body).SetExternalCache(_cache, prefix + key.ToString());
			}

			return body;
		}

		/// <summary>
		/// Socket errors become IOException. A WebException, found on the exception or its direct
		/// inner exception, maps 404 to FileNotFoundException, 403 to UnauthorizedAccessException
		/// and anything else to IOException. Fatal and other exceptions come back as the same
		/// object, which callers test with ReferenceEquals so they can rethrow the original.
		/// </summary>
		private static Exception translateException(Exception ex)
		{
			if (ex is System.Threading.ThreadAbortException ||
				ex is StackOverflowException ||
				ex is OutOfMemoryException
				) return ex;

			if (ex is SocketException)
			{
				return new IOException("A network error occurred: " + ex.Message, ex);
			}

			WebException webex = ex as WebException;
			if (webex == null && ex.InnerException != null)
			{
				webex = ex.InnerException as WebException;
			}

			if (webex != null)
			{
				if (webex.Status == WebExceptionStatus.ProtocolError)
				{
					HttpWebResponse resp = webex.Response as HttpWebResponse;
					if (resp != null)
					{
						if (resp.StatusCode == HttpStatusCode.NotFound)
						{
							return new FileNotFoundException("File not found. (404) " + resp.StatusDescription, ex);
						}
						if (resp.StatusCode == HttpStatusCode.Forbidden)
						{
							return new UnauthorizedAccessException("Access denied. (403) " + resp.StatusDescription, ex);
						}
					}
				}
				return new IOException("A protocol error occurred: " + ex.Message, ex);
			}
			return ex;
		}

		private bool exists(StorageKey id)
		{
			return exists(getFilePath(id));
		}

		/// <summary>
		/// Probes by opening the sparse stream: a Length of -1 counts as absent, and a 404 gives
		/// false.
		/// </summary>
		private bool exists(string path)
		{
			try
			{
				using(Stream body = openRead(path))
				{
					return body.Length != -1;
				}
			}
			catch(Exception ex)
			{
				Exception newex = translateException(ex);
				if (newex is FileNotFoundException) return false;
				if (ReferenceEquals(newex, ex)) throw;
				throw newex;
			}
		}

		private string getCacheKey(StorageKey key)
		{
			// Same endpoint/container/prefix form as used by openStream.
			String prefix = "Azure:" + (_bc.BaseUri == null ? null : _bc.BaseUri.ToString()) + "/" + _container.Name + "/" + Prefix;
			return prefix + key.ToString();
		}

		private string addPrefix(string path)
		{
			if (Prefix.IsNullOrEmpty())
			{
				return path;
			}
			return Prefix.TrimEnd('/') + '/' + path;
		}

		/// <summary>
		/// Example: prefix 'p/', levels 2 and key name 'abc' give 'p/a/b/' followed by
		/// id.ToString(). A name shorter than the level count gets one folder per character.
		/// </summary>
		private string getFilePath(StorageKey id)
		{
			StringBuilder sb = new StringBuilder();

			if (!Prefix.IsNullOrEmpty())
			{
				sb.Append(Prefix.TrimEnd('/'));
				sb.Append('/');
			}

			// Construct the blob path from up to [levels] leading characters of the key name, one folder each
			string n = id.Name;
			for (int i = 0; i < Math.Min(n.Length, _levels); i++)
			{
				sb.Append(n[i]);
				sb.Append("/");
			}
			sb.Append(id.ToString());

			return sb.ToString();
		}

		#endregion

		#region Upload

		internal byte[] Upload(StorageKey key, Stream input, Action<IStorageCreateProgress> progressFunc, StorageCreateProgress progressData, byte[] hash)
		{
			return create(getFilePath(key), key.Type.ContentType, input, progressFunc, progressData, hash);
		}

		/// <summary>
		/// Length counts from the current position, so a 1000-byte stream at position 100 reports
		/// 900 bytes to the progress callback.
		/// </summary>
		private byte[] create(string path, string contentType, Stream input, Action<IStorageCreateProgress> progressFunc, StorageCreateProgress progressData, byte[] hash)
		{
			long startPos = input.Position;
			long streamLength = input.Length - startPos;
			Predicate<long> progressInner = progressData.CreateBlockCallback(progressFunc, streamLength);

			try
			{
				if(!_containerExists)
				{
					_container.CreateIfNotExists();
					_containerExists = true;
				}
				WA.CloudBlockBlob blob = _container.GetBlockBlobReference(path);

				blob.Properties.ContentType = contentType;
				// leaveOpen is true so the caller's stream survives the upload and can be rewound,
				// as InternalCreate does.
				blob.UploadFromStream(new ProgressStream(input, true, progressInner));
			}
			catch(System.Threading.ThreadAbortException)
			{
			}

			return hash;
		}

		#endregion Upload

		#region Nested types

		/// <summary>
		/// Counts bytes read from the wrapped stream, starting from its position when that can be
		/// read, and passes the running position to the predicate. A false return aborts the upload
		/// with OperationCanceledException.
		/// </summary>
		private class ProgressStream : StreamWrapper
		{
			private readonly Predicate<long> _progressFunc;
			private long _pos;

			public ProgressStream(Stream input, bool leaveOpen, Predicate<long> progressFunc)
				: base(input, leaveOpen)
			{
				_progressFunc = progressFunc;
				_pos = 0;
				try
				{
					_pos = input.Position;
				}
				catch
				{
					// Might not be supported
				}
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				int res = base.Read(buffer, offset, count);
				_pos += res;
				if (_progressFunc != null && !_progressFunc(_pos)) throw new OperationCanceledException();
				return res;
			}

			public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, System.Threading.CancellationToken cancellationToken)
			{
				int res = await base.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
				_pos += res;
				if (_progressFunc != null && !_progressFunc(_pos)) throw new OperationCanceledException();
				return res;
			}
		}

		#endregion
	}
}
