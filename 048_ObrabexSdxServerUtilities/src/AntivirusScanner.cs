/*
 * Runs a configured external command-line virus scanner over files and turns any unaccepted
 * outcome into an AntivirusException. The constructor reads the configuration once into extension
 * sets, regexes, limits and a command template. Scan checks each file with IsPermittedName and
 * WillScan, and may copy files into a per-call temporary directory under cleaned names. It then
 * hands the chosen paths to scanwork. scanwork fills the template variables, starts the process
 * and enforces the timeout, then judges the exit code and the optional output patterns. Temporary
 * files and directories are deleted in finally blocks even when scanning throws.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Server.Utilities.Config;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Obrabex.Sdx.Server.Utilities
{
    public class AntivirusScanner
    {
        /// <summary>
        /// An argument containing any of these characters, or an empty argument, is wrapped in
        /// double quotes by quoteArg.
        /// </summary>
        private static readonly char[] s_charsToEscape = " \t\r\n\"><|&()[]{}^=;!'+,`~%".ToCharArray();
        private readonly TraceEventRange[] _successCodes;
        private readonly string _cmdline;
        private readonly TimeSpan _timeout;
        private readonly string _copyToDirectory;
        /// <summary>
        /// When null, no allow list applies and any extension not forbidden is permitted.
        /// </summary>
        private readonly HashSet<string> _permittedExtensions;
        private readonly long _maxScanSize;
        /// <summary>
        /// Files with these extensions pass the name check but are never handed to the scanner.
        /// </summary>
        private readonly HashSet<string> _noscanExtensions;
        private readonly HashSet<string> _forbiddenExtensions;
        /// <summary>
        /// When set, Scan reports a simulated virus for any input name this pattern matches, after
        /// the real scan has passed.
        /// </summary>
        private readonly Regex _testPattern;
        /// <summary>
        /// Any non-null pattern turns on redirection of the scanner's standard output and error.
        /// </summary>
        private readonly Regex _outSuccess, _outFailure, _errorSuccess, _errorFailure;
        private readonly bool _enabled;
        private readonly bool _asciiFilenames;

        public AntivirusScanner(AntivirusScannerElement configuration)
        {
            // When SuccessCodes is not configured, the text "0" is parsed instead.
            _successCodes = TraceEventRange.Parse(configuration.SuccessCodes ?? "0");
            _cmdline = configuration.CommandLine;
            _timeout = configuration.Timeout;
            _copyToDirectory = configuration.CopyToDirectory;
            if (!_copyToDirectory.IsNullOrEmpty())
                FileSystemHelper.CheckDirectory(_copyToDirectory);

            // Files longer than this many bytes are skipped by WillScan; they are not rejected.
            _maxScanSize = configuration.MaxScanSize;

            _enabled = configuration.Enabled;
            _asciiFilenames = configuration.AsciiFilenames;
            
            if (!string.IsNullOrEmpty(configuration.DebugFilenamePattern))
            {
                _testPattern = new Regex(configuration.DebugFilenamePattern, RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase);
            }
            if (!string.IsNullOrEmpty(configuration.ForbiddenExtensions))
            {
                // Entries are split on ';' and ',' and matched ignoring case, but they are not
                // trimmed. For example, "exe; bat,,cmd" yields "exe", " bat" and "cmd", and " bat"
                // will never match. Entries are compared without a leading dot.
                _forbiddenExtensions= new HashSet<string>(configuration.ForbiddenExtensions.Split(";,".ToCharArray(),StringSplitOptions.RemoveEmptyEntries),StringComparer.InvariantCultureIgnoreCase);
            }
            if (!string.IsNullOrEmpty(configuration.PermittedExtensions))
            {
                _permittedExtensions = new HashSet<string>(configuration.PermittedExtensions.Split(";,".ToCharArray(),StringSplitOptions.RemoveEmptyEntries),StringComparer.InvariantCultureIgnoreCase);
            }
            if (!string.IsNullOrEmpty(configuration.NoScanExtensions))
            {
                _noscanExtensions = new HashSet<string>(configuration.NoScanExtensions.Split(";,".ToCharArray(),StringSplitOptions.RemoveEmptyEntries),StringComparer.InvariantCultureIgnoreCase);
            }
            if (!string.IsNullOrEmpty(configuration.OutSuccessPattern))
            {
                _outSuccess = new Regex(configuration.OutSuccessPattern, RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase);
            }
            if (!string.IsNullOrEmpty(configuration.OutFailurePattern))
            {
                _outFailure = new Regex(configuration.OutFailurePattern, RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase);
            }
            if (!string.IsNullOrEmpty(configuration.ErrorSuccessPattern))
            {
                _errorSuccess = new Regex(configuration.ErrorSuccessPattern, RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase);
            }
            if (!string.IsNullOrEmpty(configuration.ErrorFailurePattern))
            {
                _errorFailure = new Regex(configuration.ErrorFailurePattern, RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase);
            }
        }

        public bool IsEnabled { get { return _enabled; } }

        /// <summary>
        /// Forbidden extensions win over permitted ones, and a null name or an exception gives
        /// false. A name without an extension yields "", which fails whenever an allow list exists.
        /// For example, with "pdf;docx" permitted, "report.PDF" gives "PDF", which matches ignoring
        /// case, so the result is true.
        /// </summary>
        public bool IsPermittedName(string filename)
        {
            if (filename==null)
                return false;
            try
            {
                var ext = Path.GetExtension(filename);
                if (ext == null)
                    return false;
                ext = ext.TrimStart('.');
                return (_forbiddenExtensions==null || !_forbiddenExtensions.Contains(ext)) && 
                        (_permittedExtensions==null || _permittedExtensions.Contains(ext));
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Returns false when scanning is disabled, when the extension is in the no-scan set, or
        /// when a known length exceeds _maxScanSize. A null length skips the size check. Unlike
        /// IsPermittedName, this has no try/catch, so an invalid path can throw.
        /// </summary>
        public bool WillScan(string filename, long? length)
        {
            if (!_enabled)
                return false;
            var ext = Path.GetExtension(filename);
            if (ext == null)
                return false;
            ext = ext.TrimStart('.');
            if (_noscanExtensions != null && _noscanExtensions.Contains(ext))
                return false;
            if (length != null && length > _maxScanSize)
                return false;
            return true;
        }

        /// <summary>
        /// A null array throws, and null entries are skipped. A name that fails IsPermittedName
        /// throws before any scanning starts. Reading FileInfo.Length throws for a missing file.
        /// The debug pattern is checked only after scanwork returns, against every original name,
        /// including ones WillScan skipped.
        /// </summary>
        public void Scan(string[] filenames, string context)
        {
            if (!_enabled)
                return;
            string tempDir = null;
            try
            {
                var names = new List<string>(filenames.Length);
                foreach (var filename in filenames)
                {
                    if (filename != null)
                    {
                        if (!IsPermittedName(filename))
                        {
                            throw new AntivirusException("File '" + filename + "' is not permitted.");
                        }
                        var fi = new FileInfo(filename);
                        if (WillScan(filename, fi.Length))
                        {
                            var copyNeeded = !_copyToDirectory.IsNullOrEmpty();
                            // Only the name without extension is checked here. Any character below
                            // 32 or above 127 forces a copy under a cleaned name.
                            if (_asciiFilenames && Path.GetFileNameWithoutExtension(filename).Any(x => x > 127 || x < 32))
                            {
                                copyNeeded = true;
                            }
                            string newName;
                            if (copyNeeded)
                            {
                                if (tempDir == null)
                                {
                                    // The directory is created once per call, on the first copy.
                                    // It goes under the configured copy directory, or the system
                                    // temp path when that is blank, and is named from the cleaned
                                    // context plus a random part.
                                    tempDir = Directory.CreateDirectory(Path.Combine(
                                        string.IsNullOrWhiteSpace(_copyToDirectory) ? Path.GetTempPath() : _copyToDirectory, context.SecureFilename()+"-"+Path.GetRandomFileName())).FullName;
                                }
                                var cleanName = Path.GetFileName(filename).SecureFilename();
                                // The index prefix keeps copies distinct when two inputs share a
                                // file name, giving for example "0-a.txt" and "1-a.txt".
                                newName = Path.Combine(tempDir, names.Count + "-" + cleanName);
                                // This is the fallback when the full path exceeds 250 characters,
                                // or when the cleaned name still has non-ASCII characters. Each
                                // such character becomes '_', the stem is cut to 10 characters and
                                // the extension is kept. For example, the stem
                                // "Résumé_final_version", if SecureFilename leaves it as is,
                                // becomes "R_sum__fin".
                                if (newName.Length > 250 || (_asciiFilenames && cleanName.Any(x => x > 127 || x < 32)))
                                {
                                    var cn = Path.GetFileNameWithoutExtension(cleanName);
                                    var ce = Path.GetExtension(cleanName);
                                    if (_asciiFilenames)
                                    {
                                        cn = new string(cn.ToCharArray().Select(x => x > 127 || x < 32 ? '_' : x).ToArray());
                                    }
                                    if (cn.Length > 10)
                                    {
                                        cn = cn.Substring(0,10);
                                    }
                                    newName = Path.Combine(tempDir, names.Count + "-" + cn + ce);
                                }
                                FileSystemHelper.Copy(filename, newName, false);
                            }
                            else
                            {
                                // Without a copy, the scanner reads the file in place at its
                                // original path.
                                newName = filename;
                            }

                            names.Add(newName);
                        }
                    }
                }
                // Only files accepted by WillScan are passed on; an empty list makes scanwork
                // return at once.
                scanwork(names.ToArray(), tempDir);
            }
            finally
            {
                // Deletes the copies recursively, whether scanning succeeded or threw.
                if (tempDir != null)
                    Directory.Delete(tempDir, true);
            }
            if (_testPattern != null)
            {
                var nameMatch = filenames.FirstOrDefault(x => _testPattern.IsMatch(x));
                if (nameMatch != null)
                    throw new AntivirusException("Debug(simulated): virus found in file " + nameMatch);
            }
        }

        /// <summary>
        /// "C:\My Files\a.txt" becomes "\"C:\My Files\a.txt\"", a"b becomes "a\"b", and null or
        /// empty becomes "". "C:\x.txt" is returned unchanged.
        /// </summary>
        private static string quoteArg(string arg)
        {
            arg = arg ?? string.Empty;
            if (arg.Length == 0 ||
                arg.IndexOfAny(s_charsToEscape) != -1)
            {
                return "\"" + arg.Replace("\"", "\\\"") + "\"";
            }
            return arg;
        }

        /// <summary>
        /// Throws AntivirusException in four cases: the process fails to start, it times out, its
        /// exit code is outside the success ranges, or its output breaks a pattern rule. A normal
        /// return means the files passed.
        /// </summary>
        private void scanwork(string[] filenames, string tempDir)
        {
            if (filenames == null || filenames.Length == 0)
                return;

            //wait until file is fully copied and closed and no more access is happening 
            foreach (var f in filenames)
            {
                // Each file is opened for reading while others may only read it, and one byte is
                // read; on an empty file ReadByte returns -1, which is ignored.
                using (var stream = FileSystemHelper.OpenRead(f, FileShare.Read, 1))
                {
                    stream.ReadByte();
                }
            }

            var expander = new TemplateExpanderEx();
            // Paths are quoted one by one and joined with spaces. For example, "C:\t\0-a.txt" and
            // "C:\t\1-b c.txt" give FILES = C:\t\0-a.txt "C:\t\1-b c.txt".
            expander["FILES"] = String.Join(" ", filenames.Select(x => quoteArg(x)).ToArray());
            expander["FILENAMES"] = String.Join(" ", filenames.Select(x => quoteArg(Path.GetFileName(x))).ToArray());
            expander["FILECOUNT"] = filenames.Length.ToString(CultureInfo.InvariantCulture);

            if (tempDir == null)
            {
                // no common temp dir found
                // see if all files still in the same directory
                var dirFirst = Path.GetDirectoryName(filenames[0]);
                // DIRECTORY and DIRECTORYNQ are set only when the files share one folder.
                // Otherwise neither key is given a value.
                if (filenames.Length == 1 || filenames.All(x => dirFirst == Path.GetDirectoryName(x)))
                {
                    tempDir = dirFirst;
                }
            }
            if (tempDir != null)
            {
                // Trailing separators are trimmed, so "C:\scan\" becomes "C:\scan". The NQ variant
                // is left unquoted for templates that add their own quotes.
                expander["DIRECTORY"] = quoteArg(Path.GetFullPath(tempDir).TrimEnd(Path.DirectorySeparatorChar,Path.AltDirectorySeparatorChar));
                expander["DIRECTORYNQ"] = Path.GetFullPath(tempDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            }

            string listFile = null;    // note: must remain in scope until after process has finished
            // The case-insensitive check also catches FILELISTNQ. GetTempFileName creates the
            // empty file, which is then filled with one path per line and deleted in the finally
            // block.
            if (_cmdline.Contains("FILELIST", StringComparison.OrdinalIgnoreCase))
            {
                listFile = Path.GetTempFileName();
                expander["FILELIST"] = quoteArg(listFile);
                expander["FILELISTNQ"] = listFile;
            }
            try
            {
                if (listFile != null)
                {
                    using (var sw = FileSystemHelper.CreateText(listFile))
                    {
                        foreach (var f in filenames)
                            sw.WriteLine(f);
                    }
                }

                var psi = new ProcessStartInfo();
                psi.CreateNoWindow = true;
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.ErrorDialog = false;
                psi.UseShellExecute = false;
                // The streams are redirected only when a pattern exists, since their text is read
                // for nothing else.
                if (_outFailure != null || _outSuccess != null || _errorFailure!=null || _errorSuccess!=null)
                {
                    psi.RedirectStandardError = true;
                    psi.RedirectStandardOutput = true;
                }

                // An empty char array makes TrimStart trim whitespace.
                var globalCmd = expander.Expand(_cmdline);
                globalCmd = globalCmd.TrimStart(new char[0]);
                // With a leading quote, the executable is the text up to the next quote, and the
                // remainder, including its leading space, becomes the arguments. For example,
                // "\"C:\AV\scan.exe\" /s x" gives C:\AV\scan.exe and " /s x". A missing closing
                // quote makes Substring throw ArgumentOutOfRangeException.
                if (globalCmd.StartsWith("\"",StringComparison.Ordinal))
                {
                    var end = globalCmd.IndexOf("\"", 1, StringComparison.Ordinal);
                    psi.FileName = globalCmd.Substring(1, end-1);
                    psi.Arguments = globalCmd.Substring(end+1);
                }
                else
                {
                    // Without quotes, the command splits at the first space: "scan.exe /s a" gives
                    // "scan.exe" and "/s a".
                    var end = globalCmd.IndexOf(" ", StringComparison.Ordinal);
                    if (end == -1)
                    {
                        psi.FileName = globalCmd;
                        psi.Arguments = string.Empty;
                    }
                    else
                    {
                        psi.FileName = globalCmd.Substring(0, end);
                        psi.Arguments = globalCmd.Substring(end+1);
                    }
                }


                var sbOut = new StringBuilder();
                var sbErr = new StringBuilder();
                using (var antivirus = Process.Start(psi))
                {
                    if (antivirus == null)
                        throw new AntivirusException("Failed to start the scanning process.");
                    antivirus.EnableRaisingEvents = true;
                    if (psi.RedirectStandardError)
                    {
                        // The events arrive on other threads, hence the locks. Lines are appended
                        // without separators, so patterns see the lines run together. The final
                        // event carries null Data, which appends nothing.
                        antivirus.ErrorDataReceived += (sender, args) =>
                                                       {
                                                           lock (sbErr)
                                                           {
                                                               sbErr.Append(args.Data);
                                                           }
                                                       };
                        antivirus.OutputDataReceived += (sender, args) =>
                                                        {
                                                            lock (sbOut)
                                                            {
                                                                sbOut.Append(args.Data);
                                                            }
                                                        };
                        antivirus.BeginErrorReadLine();
                        antivirus.BeginOutputReadLine();
                    }
                    // The timeout is converted to milliseconds; for example, 00:02:00 waits up to
                    // 120000 ms.
                    antivirus.WaitForExit((int)_timeout.TotalMilliseconds);
                    if (!antivirus.HasExited)
                    {
                        // The process is killed before throwing; the finally block below still
                        // deletes the list file.
                        antivirus.Kill();
                        throw new AntivirusException("Antivirus scanning timed out.");
                    }

                    // The exit code is checked before any output pattern, so a code outside the
                    // success ranges fails even if the output looks clean.
                    if (!TraceEventRange.IsInRange(_successCodes, antivirus.ExitCode))
                    {
                        // virus found (predictably)
                        throw new AntivirusException(string.Format("Antivirus exit code {0} is not permitted.", antivirus.ExitCode));
                    }

                    if (psi.RedirectStandardError)
                    {
                        // The parameterless WaitForExit also waits until the redirected streams
                        // reach end of file, so both builders hold the complete output.
                        antivirus.WaitForExit();
                        var txtOut = sbOut.ToString();
                        var txtErr = sbErr.ToString();

                        // Any single condition rejects the scan: a success pattern that does not
                        // match, or a failure pattern that does, checked for standard output and
                        // standard error separately.
                        if ((_outSuccess != null && !_outSuccess.IsMatch(txtOut)) ||
                            (_outFailure != null && _outFailure.IsMatch(txtOut)) ||
                            (_errorSuccess != null && !_errorSuccess.IsMatch(txtErr)) ||
                            (_errorFailure != null && _errorFailure.IsMatch(txtErr))
                            )
                        {
                            throw new AntivirusException(string.Format("Pattern detected in the antivirus output. Exit code={0}", antivirus.ExitCode));
                        }

                    }
                }
            }
            finally
            {
                if (listFile != null)
                    FileSystemHelper.Delete(listFile);
            }
        }
    }
}
