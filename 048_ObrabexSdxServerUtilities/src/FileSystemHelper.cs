/*
 * Wraps file and directory operations so that those taking a path first check it against a
 * directory allow-list, read once from the application settings, before calling System.IO or
 * kernel32. The check turns paths into full, backslash-terminated form and requires the directory
 * to begin with an allowed directory, ignoring case; a file is judged by the directory that
 * contains it. When the setting is absent, every path passes. A path that fails the check raises
 * SecurityException, while the Boolean overloads can return false instead. The Windows-only
 * helpers fall back to Unknown or to a plain FileStream on other platforms.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using Microsoft.Win32.SafeHandles;
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Server.Utilities.Config;


namespace Obrabex.Sdx.Server.Utilities
{
    public static class FileSystemHelper
    {
        /// <summary>
        /// Built on the first read of Value and reused after that. Returns null when the
        /// directories setting is missing; otherwise it expands environment variables, splits on
        /// semicolons or commas and normalizes each entry, so "D:/Data;E:\Out\" gives "D:\Data\"
        /// and "E:\Out\".
        /// </summary>
        private static readonly Lazy<string[]> s_jail = new Lazy<string[]>(() =>
        {
            var jail = ConfigurationManager.AppSettings["obrabex:FileJail.Directories"];
            if (jail == null)
                return null;
            // The custom message is read only here, so it stays null until the jail has been
            // evaluated with a setting present; CheckDirectory reads the jail before the message,
            // which keeps that order.
            s_exceptionMessage = ConfigurationManager.AppSettings["obrabex:FileJail.Message"];
            return Environment.ExpandEnvironmentVariables(jail).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(normalize).ToArray();
        });

        /// <summary>
        /// Used as a format string, with the normalized directory passed as argument {0}.
        /// </summary>
        private static string s_exceptionMessage;

        /// <summary>
        /// Evaluated once at type initialization; it gates the Win32Native calls below.
        /// </summary>
        private static bool s_isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Binds SetFileTime under another name; SetLastWriteTimeUtc passes null pointers for
        /// creation and access time, so only the last-write time changes.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetFileTime", ExactSpelling = true, SetLastError = true)]
        private static extern bool SetFileWriteTime(SafeFileHandle hFile, IntPtr lpCreationTime, IntPtr lpLastAccessTimeUnused, ref Int64 lpLastWriteTimeUnused);

        /// <summary>
        /// A null or empty name returns false without throwing, even when canThrow is true.
        /// Otherwise the full path is reduced to its containing directory, so C:\Data\a.txt is
        /// judged as C:\Data.
        /// </summary>
        public static bool CheckFile(string fn, bool canThrow)
        {
            return string.IsNullOrEmpty(fn) ? false : CheckDirectory(Path.GetDirectoryName(Path.GetFullPath(fn)), canThrow);
        }

        /// <summary>
        /// Throwing form that returns its argument so it can be used inline, as ChildFile does; a
        /// null or empty name passes through unchecked.
        /// </summary>
        public static string CheckFile(string fn)
        {
            CheckFile(fn, true);
            return fn;
        }

        /// <summary>
        /// A null DirectoryInfo passes null on, which CheckDirectory replaces with the current
        /// directory, and null is returned.
        /// </summary>
        public static DirectoryInfo CheckDirectory(DirectoryInfo directory)
        {
            CheckDirectory(directory?.FullName);
            return directory;
        }

        public static string CheckDirectory(string directory)
        {
            CheckDirectory(directory, true);
            return directory;
        }

        /// <summary>
        /// Core check behind every other check method. With the jail entry C:\Data\, C:\Data\Sub
        /// normalizes to C:\Data\Sub\ and passes. C:\Data2 becomes C:\Data2\ and fails, because the
        /// trailing backslash stops prefix matches across sibling names.
        /// </summary>
        public static bool CheckDirectory(string directory, bool canThrow)
        {
            // An empty or null path stands for the current working directory, so it is still
            // checked rather than allowed.
            if (string.IsNullOrEmpty(directory))
                directory = Directory.GetCurrentDirectory();

            // Trim trailing back and force slashes, convert forward slashes to back
            // slashes, then add a back slash, to ensure directory comparison is accurate
            directory = normalize(directory);

            // Skip check if directory is null - that just means no restriction
            if (s_jail.Value != null)
            {
                // Prefix match ignoring case, so any subdirectory of an allowed directory is
                // accepted.
                if (!s_jail.Value.Any(dir => directory.StartsWith(dir, StringComparison.OrdinalIgnoreCase)))
                {
                    // Without a configured message the default text is used; either way the
                    // normalized path, not the caller's text, is reported.
                    if (canThrow)
                        throw new SecurityException(string.Format(s_exceptionMessage ?? "Directory {0} is not permitted", directory));

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the file path itself as if it were a directory: it passes when the path plus a
        /// trailing backslash starts with an allowed directory.
        /// </summary>
        public static FileInfo GetFileInfo(string fn)
        {
            CheckDirectory(fn);
            return new FileInfo(fn);
        }

        public static DirectoryInfo GetDirectoryInfo(string dir)
        {
            CheckDirectory(dir);
            return new DirectoryInfo(dir);
        }

        /// <summary>
        /// Makes paths comparable: it takes the full path, strips trailing slashes, appends exactly
        /// one backslash and turns forward slashes into backslashes, so D:/Data// becomes D:\Data\.
        /// </summary>
        private static string normalize(string directory)
        {
            directory = Path.GetFullPath(directory).TrimEnd('/', '\\') + @"\";
            if (directory.Contains('/'))
                directory = directory.Replace('/', '\\');
            return directory;
        }

        /// <summary>
        /// Shared for reading by default, so other readers can open the file at the same time.
        /// </summary>
        public static FileStream OpenRead(string filename, FileShare share = FileShare.Read, int bufferSize = 64 * 1024)
        {
            return Open(filename, FileMode.Open, FileAccess.Read, share, bufferSize);
        }

        /// <summary>
        /// FileMode.Create truncates an existing file; access is exclusive and write-only by
        /// default.
        /// </summary>
        public static FileStream Create(string filename, FileAccess access = FileAccess.Write, FileShare share = FileShare.None, int bufferSize = 64 * 1024)
        {
            if (filename == null)
                throw new ArgumentNullException(nameof(filename));

            CheckFile(filename);

            return new FileStream(filename, FileMode.Create, access, share, bufferSize);
        }

        /// <summary>
        /// FileMode.CreateNew fails with IOException if the file already exists.
        /// </summary>
        public static FileStream CreateNew(string filename, FileAccess access = FileAccess.Write, FileShare share = FileShare.None, int bufferSize = 64 * 1024)
        {
            if (filename == null)
                throw new ArgumentNullException(nameof(filename));

            CheckFile(filename);

            return new FileStream(filename, FileMode.CreateNew, access, share, bufferSize);
        }

        public static FileStream OpenOrCreate(string filename, FileAccess access = FileAccess.ReadWrite, FileShare share = FileShare.ReadWrite, int bufferSize = 64 * 1024)
        {
            if (filename == null)
                throw new ArgumentNullException(nameof(filename));

            CheckFile(filename);

            return new FileStream(filename, FileMode.OpenOrCreate, access, share, bufferSize);
        }

        /// <summary>
        /// General entry point; when access or share is omitted, they follow the mode.
        /// </summary>
        public static FileStream Open(string filename, FileMode mode = FileMode.Open, FileAccess? access = null, FileShare? share = null, int bufferSize = 64 * 1024)
        {
            if (filename == null)
                throw new ArgumentNullException(nameof(filename));

            CheckFile(filename);

            // Create and CreateNew default to Write with no sharing; every other mode defaults to
            // Read shared for reading, so Open gives Read/Read.
            if (access == null)
                access = mode == FileMode.Create || mode == FileMode.CreateNew ? FileAccess.Write : FileAccess.Read;
            if (share == null)
                share = mode == FileMode.Create || mode == FileMode.CreateNew ? FileShare.None : FileShare.Read;

            return new FileStream(filename, mode, access.Value, share.Value, bufferSize);
        }

        /// <summary>
        /// UTF-8 without a byte order mark; the default encoding for the text writers here.
        /// </summary>
        public static readonly Encoding UTF8NoBom = new UTF8Encoding(false);

        public static void WriteAllBytes(string filename, byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // Writes in 1 MiB slices, so a 2.5 MiB array goes out as 1 MiB, 1 MiB and 0.5 MiB; an
            // empty array leaves an empty file.
            const int chunkSize = 1 * 1024 * 1024;

            // Create applies the directory check and truncates any existing file.
            using (var fs = Create(filename))
            {
                for (var pos = 0; pos < data.Length; pos += chunkSize)
                {
                    fs.Write(data, pos, Math.Min(chunkSize, data.Length - pos));
                }
            }
        }

        /// <summary>
        /// A call with only a name and text binds here rather than to the overload with an optional
        /// share, because C# prefers the candidate that needs no omitted defaults.
        /// </summary>
        public static void WriteAllText(string filename, string text)
        {
            WriteAllText(filename, text, UTF8NoBom);
        }

        public static void WriteAllText(string filename, string text, FileShare share = FileShare.None)
        {
            WriteAllText(filename, text, UTF8NoBom, share);
        }

        public static void WriteAllText(string filename, string text, Encoding encoding, FileShare share = FileShare.None)
        {
            if (text == null)
                throw new ArgumentNullException(nameof(text));

            // A null encoding falls back to UTF-8 without a BOM; disposing the writer flushes the
            // text before the stream closes.
            using (var fs = Create(filename, share: share))
            using (var sw = new StreamWriter(fs, encoding ?? UTF8NoBom))
            {
                sw.Write(text);
            }
        }

        public static string ReadAllText(string fn)
        {
            // Only the check goes through this class; File.ReadAllText detects the encoding from
            // any byte order mark and otherwise reads UTF-8.
            CheckFile(fn);
            return File.ReadAllText(fn);
        }

        public static void Delete(FileInfo fn)
        {
            // A null FileInfo is ignored rather than checked.
            if (fn == null) return;
            CheckFile(fn.FullName);
            fn.Delete();
        }

        public static void Delete(string fn)
        {
            // The check runs first, so a path outside the allowed directories throws even if the
            // file does not exist; a null or empty name throws nothing and deletes nothing.
            CheckFile(fn);
            if (!string.IsNullOrEmpty(fn))
                File.Delete(fn);
        }

        /// <summary>
        /// Returns the kernel32 file type of an open handle on Windows; on other platforms it
        /// returns Unknown.
        /// </summary>
        public static FileType GetFileType(IntPtr handle)
        {
            if (s_isWindows)
                return (FileType)Win32Native.GetFileType(handle);
            return FileType.Unknown;
        }

        /// <summary>
        /// Opens a temporary handle only to classify the path. The handle is closed before
        /// returning, and a failed open yields Unknown.
        /// </summary>
        public static FileType GetFileType(string fn,
            FileAccess access = FileAccess.Read,
            FileShare share = FileShare.ReadWrite,
            FileMode mode = FileMode.Open,
            FileAttributes attribites = FileAttributes.Normal)
        {
            CheckFile(fn);
            if (s_isWindows)
            {
                using (var h = Win32Native.CreateFile(fn, access, share, IntPtr.Zero, mode, attribites, IntPtr.Zero))
                {
                    if (!h.IsInvalid)
                        return (FileType)Win32Native.GetFileType(h.DangerousGetHandle());
                }
            }
            return FileType.Unknown;
        }

        /// <summary>
        /// On Windows the file is opened through CreateFile and the FileStream takes over the
        /// handle. If that fails, or on other platforms, the managed constructor opens it instead,
        /// and its errors surface as exceptions.
        /// </summary>
        public static FileStream OpenFileNative(string fn,
            FileAccess access = FileAccess.Read,
            FileShare share = FileShare.ReadWrite,
            FileMode mode = FileMode.Open,
            int bufferSize = 4096 // default buffer size
            )
        {
            CheckFile(fn);
            if (s_isWindows)
            {
                var h = Win32Native.CreateFile(fn, access, share, IntPtr.Zero, mode, FileAttributes.Normal, IntPtr.Zero);
                if (!h.IsInvalid)
                    return new FileStream(h, access, bufferSize);
            }
            return new FileStream(fn, mode, access, share, bufferSize);
        }

        public static StreamWriter CreateText(string fn)
        {
            CheckFile(fn);
            return File.CreateText(fn);
        }

        public static void Copy(string sourceFn, string destinationFn, bool overwrite = false)
        {
            CheckFile(sourceFn);
            CheckFile(destinationFn);
            File.Copy(sourceFn, destinationFn, overwrite);
        }

        /// <summary>
        /// A path outside the allowed directories throws rather than returning false.
        /// </summary>
        public static bool Exists(string fn)
        {
            CheckFile(fn);
            return File.Exists(fn);
        }

        /// <summary>
        /// Only the parent directory is checked; the combined child path is returned without a
        /// check of its own.
        /// </summary>
        public static string Child(this DirectoryInfo dir, string name)
        {
            return Path.Combine(CheckDirectory(dir.FullName), name);
        }

        /// <summary>
        /// Unlike Child, this checks the directory that holds the combined path.
        /// </summary>
        public static FileInfo ChildFile(this DirectoryInfo dir, string name)
        {
            return new FileInfo(CheckFile(Path.Combine(dir.FullName, name)));
        }

        public static DirectoryInfo CreateDirectory(DirectoryInfo directory)
        {
            return CreateDirectory(directory?.FullName);
        }

        /// <summary>
        /// The checked string goes straight to Directory.CreateDirectory, which also creates
        /// missing parent directories.
        /// </summary>
        public static DirectoryInfo CreateDirectory(string directory)
        {
            return Directory.CreateDirectory(CheckDirectory(directory));
        }

        public static byte[] ReadAllBytes(string fn)
        {
            CheckFile(fn);
            return File.ReadAllBytes(fn);
        }

        public static string[] ReadAllLines(string fn)
        {
            CheckFile(fn);
            return File.ReadAllLines(fn);
        }

        /// <summary>
        /// A null sequence skips the write after the check, so no file is created.
        /// </summary>
        public static void AppendAllLines(string fn, IEnumerable<string> strings)
        {
            CheckFile(fn);
            if (strings != null)
                File.AppendAllLines(fn, strings);
        }

        /// <summary>
        /// Values match the Win32 FILE_TYPE_* codes returned by GetFileType, so the raw int is cast
        /// directly.
        /// </summary>
        public enum FileType
        {
            Unknown = 0x0000,
            Disk = 0x0001,
            Char = 0x0002,
            Pipe = 0x0003,
            Remote = 0x8000
        }

        /// <summary>
        /// With CharSet.Auto and LPTStr, the file name is marshalled as UTF-16 on Windows NT; the
        /// enum arguments are sent as 32-bit unsigned values.
        /// </summary>
        private class Win32Native
        {
            [DllImport("kernel32.dll")]
            public static extern int GetFileType(IntPtr handle);

            [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
            public static extern SafeFileHandle CreateFile([MarshalAs(UnmanagedType.LPTStr)] string filename, [MarshalAs(UnmanagedType.U4)] FileAccess access, [MarshalAs(UnmanagedType.U4)] FileShare share, IntPtr securityAttributes, [MarshalAs(UnmanagedType.U4)] FileMode creationDisposition, [MarshalAs(UnmanagedType.U4)] FileAttributes flagsAndAttributes, IntPtr templateFile);
        }

        /// <summary>
        /// Converts to a UTC FILETIME (100-nanosecond ticks since 1601) and sets only the
        /// last-write time on the open handle. No directory check is made because no path is
        /// involved.
        /// </summary>
        public static void SetLastWriteTimeUtc(SafeFileHandle handle, DateTime lastWriteTime)
        {
            var time = lastWriteTime.ToFileTimeUtc();
            SetFileWriteTime(handle, IntPtr.Zero, IntPtr.Zero, ref time);
        }
    }
}
