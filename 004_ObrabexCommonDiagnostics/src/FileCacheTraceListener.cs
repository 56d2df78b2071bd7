/*
 * Buffers trace events in a FileCache and passes the cached streams to a subclass's Upload(Stream)
 * for sending. The constructor fixes a default filename template. CreateFileCache builds the cache
 * only once, reading the listener's attributes to override the cache defaults. After that,
 * AssureNoInit blocks further changes to the cache filename. AppendEvent writes into the cache, so
 * CreateFileCache must run before it. The protected Upload overloads wrap the actual send with
 * timing and debug logging, and the static FlushAndUploadAll flushes the shared writers before the
 * file caches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

namespace Obrabex.Common.Diagnostics
{
	public abstract class FileCacheTraceListener : ReadableTraceListener
	{
		/// <summary>
		/// Template handed to FileCache unless the cacheFilename attribute is set.
		/// </summary>
		private readonly string _filename;
		/// <summary>
		/// Stays null until CreateFileCache runs, and a non-null value marks the listener as
		/// initialized.
		/// </summary>
		private FileCache _cache;

		protected abstract void Upload(Stream stream);

		/// <summary>
		/// A null writer becomes TextWriter.Null. For example, an empty fileName, process "my-app"
		/// and extension ".log" give "&lt;temp&gt;/EFC-myapp-{utctime:yyyyMMdd}.{pid}-{guid}.log".
		/// </summary>
		public FileCacheTraceListener(TextWriter writer, string fileName, string name, string extension)
			: base(writer ?? TextWriter.Null, name)
		{
			// The process handle is fetched even when fileName is supplied, and it is disposed
			// once the name has been read.
			using (var process = Process.GetCurrentProcess())
			{
				if (string.IsNullOrEmpty(fileName))
				{
					fileName = Path.Combine(Path.GetTempPath(), "EFC-" + new string(process.ProcessName.Where(char.IsLetterOrDigit).ToArray()) + "-{utctime:yyyyMMdd}");
				}
			}

			_filename = fileName + ".{pid}-{guid}" + extension;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				_cache?.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// IsDebug is read once, so the start and end messages stay consistent. Only the path part
		/// of the destination is logged, which drops the query. An exception is caught only in
		/// debug mode, logged and rethrown; otherwise it passes through untouched.
		/// </summary>
		protected void Upload(Stream originalStream, Uri destination, long? length, Action uploadAction)
		{
			var sw = Stopwatch.StartNew();
			var debug = IsDebug;

			try
			{
				if (debug)
				{
					var fileStream = originalStream as FileStream;
					var origin = fileStream != null ? fileStream.Name : originalStream.GetType().Name;
					Debug("Sending [" + (length?.ToString() ?? "n/a") + "] bytes from [" + (origin) + "] to [" + (destination.GetLeftPart(UriPartial.Path)) + "]...");
				}

				uploadAction();

				if (debug)
				{
					Debug($"Succeeded. Elapsed: [{sw.ElapsedMilliseconds}] ms");
				}
			}
			catch (Exception ex) when (debug)
			{
				Debug("Upload exception: [" + SquareTraceConvertor.FormatException(ex, false) + "]");
				throw;
			}
		}

		protected void Upload(Stream originalStream, WebClient wc, Uri destination, byte[] data)
		{
			// The logged length is the byte count of data.
			Upload(originalStream, destination, data.Length, () => wc.UploadData(destination, data));
		}

		protected override string[] GetSupportedAttributes()
		{
			// A null base list counts as empty, and the HashSet drops duplicate names.
			var set = new HashSet<string>(base.GetSupportedAttributes() ?? Array.Empty<string>());
			set.UnionWith(new[] { "cacheFilename", "cacheMaxAge", "cacheFlushAfter", "cacheFlushEvery", "cacheScanDelay", "cacheScanPeriod",
				"cacheDiskFlushEvery", "cacheShutdownDelay", "cacheShutdownFinalDelay", "cacheMaxSize", "cacheParallel", "cacheRetryPeriods" });
			return set.ToArray();
		}

		public string CacheFilename
		{
			get => GetAttribute("cacheFilename");
			set
			{
				AssureNoInit();
				Attributes["cacheFilename"] = value;
			}
		}

		protected void AssureNoInit()
		{
			if (_cache != null)
			{
				throw new InvalidOperationException("File cache already exists");
			}
		}

		protected void CreateFileCache()
		{
			CreateFileCache(null);
		}

		/// <summary>
		/// Repeated calls keep the first configuration. int.Parse throws on malformed numbers and
		/// leaves _cache null. maxFileCache only lowers MaxDiskFileSize: with an attribute of 1000
		/// and a cap of 500 the result is 500, and null means no cap.
		/// </summary>
		protected void CreateFileCache(int? maxFileCache)
		{
			if (_cache != null)
			{
				return;
			}

			FileCacheConfiguration cacheConfiguration = new FileCacheConfiguration
			{
				FilenameTemplate = _filename,
			};

			string tmp;
			if (!string.IsNullOrEmpty(tmp = GetAttribute("cacheFilename")))
			{
				cacheConfiguration.FilenameTemplate = tmp;
			}

			OverrideTimeSpan("cacheMaxAge", ref cacheConfiguration.MaxAge);
			OverrideTimeSpan("cacheFlushAfter", ref cacheConfiguration.FlushToCloudAfter);
			OverrideTimeSpan("cacheFlushEvery", ref cacheConfiguration.FlushToCloudEvery);
			OverrideTimeSpan("cacheScanDelay", ref cacheConfiguration.ScanDirectoryDelay);
			OverrideTimeSpan("cacheScanPeriod", ref cacheConfiguration.ScanDirectoryPeriod);
			OverrideTimeSpan("cacheDiskFlushEvery", ref cacheConfiguration.DiskFlush);
			OverrideTimeSpan("cacheShutdownDelay", ref cacheConfiguration.ShutdownDispose);
			OverrideTimeSpan("cacheShutdownFinalDelay", ref cacheConfiguration.ShutdownFinalize);

			if (!string.IsNullOrEmpty(tmp = GetAttribute("cacheMaxSize")))
			{
				cacheConfiguration.MaxDiskFileSize = int.Parse(tmp, CultureInfo.InvariantCulture);
			}

			if (!string.IsNullOrEmpty(tmp = GetAttribute("cacheParallel")))
			{
				cacheConfiguration.ParallelUploads = int.Parse(tmp, CultureInfo.InvariantCulture);
			}

			if (!string.IsNullOrEmpty(tmp = GetAttribute("cacheRetryPeriods")))
			{
				// "-" clears the retry periods. Otherwise the value is split on ';' or ',', so
				// "500;00:00:05" gives 500 ms and 5 s.
				if (tmp == "-")
				{
					cacheConfiguration.RetryPeriods = null;
				}
				else
				{
					cacheConfiguration.RetryPeriods = tmp.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries).Select(ParseTimeSpan).ToArray();
				}
			}

			if (maxFileCache.HasValue &&
				cacheConfiguration.MaxDiskFileSize > maxFileCache.Value)
			{
				cacheConfiguration.MaxDiskFileSize = maxFileCache.Value;
			}

			// Each stream the cache produces is routed to the abstract Upload(Stream).
			_cache = new FileCache(cacheConfiguration, x => Upload(x));
			_cache.Init(DateTime.UtcNow);
		}

		/// <summary>
		/// A bare number means milliseconds in the invariant culture, so "1500" gives 1.5 s.
		/// "00:01:00" fails the number parse and falls to TimeSpan.Parse, which gives one minute.
		/// </summary>
		protected static TimeSpan ParseTimeSpan(string value)
		{
			if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var milliseconds))
			{
				return TimeSpan.FromMilliseconds(milliseconds);
			}

			return TimeSpan.Parse(value);
		}

		/// <summary>
		/// A missing or empty attribute leaves ts at its current default.
		/// </summary>
		protected void OverrideTimeSpan(string name, ref TimeSpan ts)
		{
			var value = GetAttribute(name);

			if (string.IsNullOrEmpty(value))
			{
				return;
			}

			ts = ParseTimeSpan(value);
		}

		public static string JsonEscape(string text, int maxLength = -1)
		{
			if (text == null)
			{
				return text;
			}

			// Avoid creating a StringBuilder if string does not need escaping
			if ((maxLength == -1 || text.Length <= maxLength) &&
				!text.Any(x => x == '\\' || x == '"' || x < ' ' || x > '~'))
			{
				return text;
			}

			var sb = new System.Text.StringBuilder(text.Length + 4);

			foreach (var c in text)
			{
				switch (c)
				{
				case '\"':
				case '\\':
					sb.Append('\\');
					sb.Append(c);
					break;

				case '\b':
					sb.Append("\\b");
					break;

				case '\t':
					sb.Append("\\t");
					break;

				case '\n':
					sb.Append("\\n");
					break;

				case '\f':
					sb.Append("\\f");
					break;

				case '\r':
					sb.Append("\\r");
					break;

				default:
					if (!char.IsLetterOrDigit(c) && (c < ' ' || c > '~'))
					{
						sb.AppendFormat("\\u{0:x4}", (uint)c);
					}
					else
					{
						sb.Append(c);
					}

					break;
				}

				// Truncation is checked after every appended character. With maxLength 40 and 50
				// 'a's, the 41st character makes the length 41, which is cut to 37 plus "...",
				// giving exactly 40.
				if (maxLength > 0 && sb.Length > maxLength)
				{
					if (maxLength > 30)
					{
						sb.Length = maxLength - 3;
						sb.Append("...");
						break;
					}

					sb.Length = maxLength;
					break;
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// The base writer is flushed before the cache.
		/// </summary>
		public override void Flush()
		{
			base.Flush();
			_cache?.Flush();
		}

		public static bool FlushAndUploadAll()
		{
			SharedWriter.FlushAll(null);
			return FileCache.FlushAndUploadAll(null);
		}

		/// <summary>
		/// Shared writers are flushed first so their pending output reaches the caches before they
		/// upload.
		/// </summary>
		public static bool FlushAndUploadAll(TimeSpan maxDelay)
		{
			SharedWriter.FlushAll(maxDelay);
			return FileCache.FlushAndUploadAll(maxDelay);
		}

		public override bool IsThreadSafe => true;

		/// <summary>
		/// Requires CreateFileCache to have run first, since _cache is used without a null check.
		/// </summary>
		protected void AppendEvent(DateTime eventTime, int eventId, string message, byte[] eventData)
		{
			_cache.Append(eventTime, eventId, message, eventData);
		}
	}
}
