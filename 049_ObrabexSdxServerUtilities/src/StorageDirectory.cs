/*
 * Stores keyed values as files under a root directory, nesting each file in directories named
 * after the first characters of its key name. Keyed operations turn a key into a relative path and
 * combine it with the root; reads and keyed writes pass the file stream through the base class's
 * unwrap and wrap steps. File calls that fail with an existing-file or sharing error are retried
 * with growing sleeps until the configured sharing timeout. A write that fails after its file was
 * opened deletes that file, so a failed write leaves no file behind. Listing walks the tree
 * breadth-first and yields only files whose extension and name parse as a key of a known type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Obrabex.Common.Crypto;

namespace Obrabex.Sdx.Server.Utilities
{
	/// <summary>
	/// Directory-based storage
	/// </summary>
	class StorageDirectory : StorageBase, IRawStorage
	{
		private readonly string _root;
		private readonly int _levels;
		private readonly TimeSpan _lockingTimeout;

		public StorageDirectory(Config.StorageElement configuration, StorageValueType[] knownTypes, IKeychain keychain, string prefix = null)
			: base(configuration, knownTypes, keychain, prefix)
		{
			_root = configuration.Directory;
			_lockingTimeout = configuration.SharingTimeout;
			// Number of single-character directory levels a key is nested under; DirectoryLevels
			// wins when set, otherwise Levels is used.
			_levels = configuration.DirectoryLevels ?? configuration.Levels;

			// When a prefix is set, values live in a subdirectory of the configured directory; the
			// constructor argument is used if non-empty, otherwise the Prefix property.
			if (!Prefix.IsNullOrEmpty())
				_root = Path.Combine(_root, prefix.IfNullOrEmpty(Prefix));

			// check and create root directory
			FileSystemHelper.CheckDirectory(_root);
			System.IO.Directory.CreateDirectory(_root);
		}

		/// <summary>
		/// Storage root directory
		/// </summary>
		public string Directory
		{
			get { return _root; }
		}

		public override string ToString()
		{
			return string.Format("DirectoryStorage(dir='{0}', prefix='{1}')", _root, Prefix);
		}

		public override Exception[] Delete(StorageKey[] ids, StorageDeleteOptions options = StorageDeleteOptions.None)
		{
			if (ids == null)
				return null;

			var quiet = (options & StorageDeleteOptions.Quiet) != 0;
			// In quiet mode the result is null; otherwise it has one slot per id, left null for
			// each id that was deleted or absent.
			var exceptions = quiet ? null : new Exception[ids.Length];
			for (var i = 0; i < ids.Length; i++)
			{
				var id = ids[i];
				try
				{
					var fid = getRawPath(id);
					withSharingRetries(() =>
					{
						try
						{
							// A missing file or directory counts as success, so deleting twice is
							// harmless.
							if (File.Exists(fid))
								File.Delete(fid);
						}
						catch (DirectoryNotFoundException) { }
						catch (FileNotFoundException) { }

						return 0;
					});
				}
				catch (Exception ex)
				{
					// Fatal runtime exceptions are never collected per item; they abort the whole
					// batch.
					if (ex is ThreadAbortException || ex is StackOverflowException || ex is OutOfMemoryException)
						throw;

					if (!quiet)
						exceptions[i] = ex;
				}
			}

			return exceptions;
		}

		internal override bool InternalCreate(StorageKey key, Stream valueStream, StorageCreateOptions options, bool writeRaw, Action<IStorageCreateProgress> progressFunc, StorageCreateProgress progressData)
		{
			bool fileOpened = false;
			try
			{
				// A total length is only passed when writing raw from a seekable stream, since a
				// wrapped output need not match the input length.
				var predicate = progressData.CreateBlockCallback(progressFunc,
					writeRaw && valueStream.CanSeek ? valueStream.Length : (long?)null);

				// If we're writing raw, it's fine, if not we have to wrap the stream (e.g. encrypt)
				using (var outStream = internalOpenWrite(getRelativePath(key), options))
				{
					// Without Overwrite, an existing or locked target yields null and the create
					// reports false instead of throwing.
					if (outStream == null) // Can happen if file exists and we're not overwriting
						return false;

					// Set only after the file is opened, so a failure before that point cannot
					// delete a file that this call did not create.
					fileOpened = true;
					if (writeRaw)
						valueStream.CopyTo(outStream, 65536, predicate);
					else
					{
						// The inner using ends first, so the wrapping stream is disposed before
						// the file stream it writes into.
						using (var storageStream = WrapStream(key, outStream))
							valueStream.CopyTo(storageStream, 65536, predicate);
					}

					return true;
				}
			}
			catch // Params guarantee writing a complete file or no file, so cleanup
			{
				try
				{
					if (fileOpened)
						Delete(new []{ key }, StorageDeleteOptions.Quiet | StorageDeleteOptions.Incomplete);
				}
				catch { }

				throw;
			}
		}

		public override bool Touch(StorageKey id)
		{
			try
			{
				// Just update the Last Modified - mtime in unix
				new FileInfo(getRawPath(id)).LastWriteTimeUtc = DateTime.UtcNow;
				return true;
			}
			catch
			{
				return false;
			}
		}

		public override bool Exists(StorageKey id)
		{
			return File.Exists(getRawPath(id));
		}

		public override StorageValueInfo Find(StorageKey id)
		{
			var fi = new FileInfo(getRawPath(id));
			if (!fi.Exists)
				return null;

			return new StorageValueInfo
			{
				Key = id,
				Status = HasExpired(id, fi.LastWriteTimeUtc, DateTime.UtcNow) ? StorageValueStatus.Expired : StorageValueStatus.Normal,
				Length = fi.Length,
				LastWriteAtUtc = fi.LastWriteTimeUtc
			};
		}

		/// <summary>
		/// Enumerate storage keys with selected filter
		/// </summary>
		/// <param name="options"></param>
		/// <returns></returns>
		public override IEnumerable<StorageValueInfo> List(StorageListOptions options = StorageListOptions.None)
		{
			// Raw mode returns StorageValueInfoRaw items and skips the check that a file sits at
			// its key's own nested path.
			var internalOptions = ((options & StorageListOptions.Raw) != 0);
			var time = DateTime.UtcNow;

			// To allow for early break within the foreach loop, we wrap the loop within the enumerable
			// NB: Throwing exceptions while enumerating (e.g. when reading Stream stuff failing) can lead to incorrect storage list results
			foreach (var fi in RawList(options))
			{
				// RawList reports names with '/' separators, so they are converted back before
				// being compared with getRelativePath.
				var rawKeyun = toBackslashes(fi.Name);

				// Check for correct extension
				var type = FindKnownType(Path.GetExtension(rawKeyun));
				if (type == null)
					continue;

				// Check for correct key etc...
				StorageKey id;
				// Outside raw mode a file is skipped unless its path equals, case-insensitively,
				// the path its key maps to; a well-named file placed at the wrong depth is
				// therefore not listed.
				if (!StorageKey.TryParse(Path.GetFileNameWithoutExtension(rawKeyun), type.Value, out id) ||
					!internalOptions && !string.Equals(getRelativePath(id), rawKeyun, StringComparison.OrdinalIgnoreCase))
					continue;

				var svi = !internalOptions ? new StorageValueInfo() : new StorageValueInfoRaw { RawFileInfo = fi };
				svi.Key = id;
				svi.Status = HasExpired(id, fi.Modified, time) ? StorageValueStatus.Expired : StorageValueStatus.Normal;
				svi.Length = fi.Size;
				svi.LastWriteAtUtc = fi.Modified;

				yield return svi;
			}
		}

		private string getRawPath(StorageKey id)
		{
			// A null key maps to the root directory itself.
			if (id == null)
				return _root;

			return GetRawUrl(getRelativePath(id));
		}

		public string GetRawUrl(string relativeRawPath)
		{
			if (relativeRawPath == null)
				return _root;

			return Path.Combine(_root, relativeRawPath);
		}

		private string getRelativePath(StorageKey id)
		{
			// With _levels 2 and key name "ab", the result is "a", separator, "b", separator, then
			// the key text; a one-character name gets only one level, since the loop stops at the
			// name length.
			var sb = new StringBuilder();
			var keyName = id.Name;
			for (var i = 0; i < Math.Min(keyName.Length, _levels); i++)
			{
				sb.Append(keyName[i]);
				sb.Append(Path.DirectorySeparatorChar);
			}

			sb.Append(id.ToString());

			return sb.ToString();
		}

		private Stream internalOpenWrite(string path, StorageCreateOptions options)
		{
			// Raw paths may arrive with '/' separators, so they are converted before combining
			// with the root.
			var file = Path.Combine(_root, toBackslashes(path));
			FileSystemHelper.CheckFile(file);
			var fi = new DirectoryInfo(Path.GetDirectoryName(file));
			if (!fi.Exists)
				fi.Create();

			var overwrite = options.Has(StorageCreateOptions.Overwrite);
			// Retries apply only to overwriting writes; a create-new write must fail fast when the
			// file already exists.
			if (overwrite && !options.Has(StorageCreateOptions.NoRetries))
				return withSharingRetries(() => FileSystemHelper.Create(file, FileAccess.Write, FileShare.None, 65536)); // File can be replaced by another
			
			try
			{
				// Or this file can already exist
				return overwrite ? FileSystemHelper.Create(file, FileAccess.Write, FileShare.None, 65536) : FileSystemHelper.CreateNew(file, FileAccess.Write, FileShare.None, 65536);
			}
			catch (IOException ioe) when (!overwrite)
			{
				if (CryptoFactory.IsWindows)
				{
					var hr = (uint)Marshal.GetHRForException(ioe);
					if (hr == 0x80070050 /*ERROR_FILE_EXISTS*/ || hr == 0x80070020 /*ERROR_SHARING_VIOLATION*/)
						return null;
				}

				// This applies to cloud-based storages (google drive) which takes quite long to remove deleted stuff
				if (File.Exists(file))
					return null;

				throw;
			}
		}

		public override Stream OpenRead(StorageKey key)
		{
			var file = getRawPath(key);

			try
			{
				// If unwrapping fails, the opened file is closed before rethrowing so the handle
				// is not left open.
				var ret = withSharingRetries(() => (Stream)FileSystemHelper.OpenRead(file, FileShare.Read, 65536));

				try
				{
					return UnwrapStream(key, ret);
				}
				catch
				{
					try { ret.Close(); }
					catch { }

					throw;
				}
			}
			catch (DirectoryNotFoundException de)
			{
				// A missing directory becomes FileNotFoundException, so a key missing at any level
				// raises the same exception type.
				throw new FileNotFoundException("File not found", file, de);
			}
		}

		private T withSharingRetries<T>(Func<T> action)
		{
			// Sleeps run 10, 20, 40 ... 640, 1280 ms and then stay at 1280, because doubling stops
			// once the delay reaches 1000 or more.
			var delay = 10;
			var sw = Stopwatch.StartNew();
			while (true)
			{
				try
				{
					return action.Invoke();
				}
				catch (Exception ex) when (sw.Elapsed < _lockingTimeout)
				{
					// To handle gdrive or anything syncing
					if (CryptoFactory.IsWindows && ex is UnauthorizedAccessException ||
						ex is IOException ioe && (Marshal.GetHRForException(ioe) == -2147024816 /*ERROR_FILE_EXISTS*/ ||
						Marshal.GetHRForException(ioe) == -2147024864 /*ERROR_SHARING_VIOLATION*/))
					{
						Thread.Sleep(delay);
						if (delay < 1000)
							delay *= 2;

						continue;
					}

					throw;
				}
			}
		}

		public Exception[] RawDelete(string[] rawPaths, StorageDeleteOptions options)
		{
			if (rawPaths == null)
				return null;

			var quiet = (options & StorageDeleteOptions.Quiet) != 0;
			var exceptions = quiet ? null : new Exception[rawPaths.Length];
			for (var i = 0; i < rawPaths.Length; i++)
			{
				try
				{
					var file = Path.Combine(_root, rawPaths[i]);
					// Raw paths may come from RawList listings, so each resolved path is checked
					// before deletion.
					FileSystemHelper.CheckFile(file); // Must have - can also happen from RawList

					// And any exceptions has Path so we don't need to add it here
					if (new DirectoryInfo(Path.GetDirectoryName(file)).Exists)
						withSharingRetries(() =>
						{
							File.Delete(file);
							return 0;
						});
				}
				catch (Exception ex)
				{
					if (ex is ThreadAbortException || ex is StackOverflowException || ex is OutOfMemoryException)
						throw;

					if (!quiet)
						exceptions[i] = ex;
				}
			}

			return exceptions;
		}

		public Stream RawOpenRead(string rawPath)
		{
			var file = Path.Combine(_root, rawPath);

			try
			{
				return withSharingRetries(() => (Stream)FileSystemHelper.OpenRead(file, FileShare.Read, 65536));
			}
			catch (DirectoryNotFoundException de)
			{
				throw new FileNotFoundException("File not found", file, de);
			}
		}

		public bool RawExists(string rawPath)
		{
			var file = Path.Combine(_root, toBackslashes(rawPath));
			FileSystemHelper.CheckFile(file);
			return File.Exists(file);
		}

		public void RawCreate(string rawPath, string contentType, Stream valueStream, Action<IStorageCreateProgress> progressFunc, byte[] md5Hash)
		{
			var progressData = new StorageCreateProgress(1);

			var fileOpened = false;
			try
			{
				var predicate = progressData.CreateBlockCallback(progressFunc,
					valueStream.CanSeek ? valueStream.Length : (long?)null);

				// Raw creates always overwrite, and with retries, since NoRetries is not passed.
				using (var outStream = internalOpenWrite(rawPath, StorageCreateOptions.Overwrite))
				{
					// From here on, a failure deletes the raw path, which may remove a file that
					// existed before this call.
					fileOpened = true;
					// No expiry support here, but we don't store non-temp here unless it's recovering hidden upload
					valueStream.CopyTo(outStream, 65536, predicate);
				}
			}
			catch // On failure, throw away the possibly incomplete file
			{
				try
				{
					if (fileOpened)
						RawDelete(new[] { rawPath }, StorageDeleteOptions.Quiet | StorageDeleteOptions.Incomplete);
				}
				catch { }

				throw;
			}
		}

		public IEnumerable<RawFileInfo> RawList()
		{
			return RawList(StorageListOptions.None);
		}

		public IEnumerable<RawFileInfo> RawList(StorageListOptions options)
		{
			var dirQueue = new Queue<string>();
			// The empty string stands for the root; the queue gives breadth-first order, so a
			// directory's files come before those of its subdirectories.
			dirQueue.Enqueue(string.Empty);
			while (dirQueue.Count > 0)
			{
				var relDir = dirQueue.Dequeue();
				var root = new DirectoryInfo(Path.Combine(_root, relDir));
				var dirs = root.GetDirectories();
				// Sorting directories makes the walk order repeatable across runs and file
				// systems.
				Array.Sort(dirs, new FileComparer());

				foreach (var dir in dirs)
					dirQueue.Enqueue(relDir.Length == 0 ? dir.Name : relDir + Path.DirectorySeparatorChar + dir.Name);

				IEnumerable<FileInfo> @do;
				// NaturalOrder streams files lazily in file system order instead of loading and
				// sorting each directory.
				if (options.Has(StorageListOptions.NaturalOrder))
					@do = root.EnumerateFiles();
				else
				{
					var files = root.GetFiles();
					Array.Sort(files, new FileComparer()); // The server doesn't really care in which order these are returned, but test cases do to remove random factor from tests
					@do = files;
				}

				foreach (var fi in @do)
				{
					yield return new RawFileInfo
					{
						Name = toSlashes(relDir.Length == 0 ? fi.Name : relDir + Path.DirectorySeparatorChar + fi.Name),
						Size = fi.Length,
						Modified = fi.LastWriteTimeUtc
					};
				}
			}
		}

		private class FileComparer : IComparer<FileSystemInfo>
		{
			public int Compare(FileSystemInfo x, FileSystemInfo y)
			{
				// Ordinal, case-insensitive name order, matching the case-insensitive path
				// comparison used in List.
				return StringComparer.OrdinalIgnoreCase.Compare(x.Name, y.Name);
			}
		}

		private static string toBackslashes(string p)
		{
			if (p != null)
				p = p.Replace('/', Path.DirectorySeparatorChar);
			return p;
		}

		private static string toSlashes(string p)
		{
			if (p != null)
				p = p.Replace(Path.DirectorySeparatorChar, '/').Replace(Path.AltDirectorySeparatorChar, '/');
			return p;
		}
	}
}
