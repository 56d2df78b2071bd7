/*
 * Tests for text lookup. Starting the container fills FileReaderCache with the shipped texts. A
 * lookup with an unknown key gives "$" plus the key. Layers are read in order default, culture,
 * exact culture and custom, and later ones override earlier ones. Values may hold [[key]] links
 * and \r\n escapes. One test scans the solution's .xaml and .cs sources for literal keys and
 * requires each to resolve. Folder and Texts supply a directory or in-memory layers to
 * ObrabexFileReader.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Autofac;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.DynamicTextControl.Extensions.DependencyInjection;
using Xunit;

namespace Obrabex.ControlLibraries.DynamicTextControl.Tests
{
    public class DynamicTextTests
    {
        private sealed class Folder : IFolderFinderFactory
        {
            public string Path;
            public string LanguageFileFolder() => Path;
        }

        /// <summary>
        /// Each layer is handed out as a new UTF-8 MemoryStream; layers left at "" give empty
        /// streams and add nothing.
        /// </summary>
        private sealed class Texts : IFileLoader
        {
            public string Default = "", Culture = "", Culture2 = "", Custom = "";
            private static Stream S(string t) => new MemoryStream(Encoding.UTF8.GetBytes(t));
            public Stream LoadDefaultFileStream() => S(Default);
            public Stream LoadCultureFileStream() => S(Culture);
            public Stream LoadExactCultureFileStream() => S(Culture2);
            public Stream LoadCustomFileStream() => S(Custom);
        }

        [Fact]
        public void Container_start_loads_the_shipped_texts_beside_the_dll()
        {
            var builder = new ContainerBuilder();
            builder.AddDynamicTextControl();
            using (builder.Build())
            {
                // The static cache is filled by the container start, so it is read inside the
                // using block.
                var reader = FileReaderCache.ObrabexFileReader;
                Assert.Equal("OK", reader["WpfOK"]);
                Assert.Equal(reader["ProductName"], reader["WpfObrabexSwitch"]);
                Assert.Equal("Version 1.2", reader.ReplaceWithParameters("TaskDialogVersionFormat1", "1.2"));
                // Unknown keys do not throw; they come back as "$" followed by the key.
                Assert.Equal("$NoSuchKey", reader["NoSuchKey"]);
            }
        }

        // The lookups as the parts write them: the XAML markup extension, the reader's indexer and
        // ReplaceWithParameters (in files that use 008), and the keys handed on to them anywhere
        // (error dialogs, failed queues, dialog titles).
        private static readonly Regex Xaml = new Regex(@"TranslatableText\s+(\w+)");
        /// <summary>
        /// Captures only quoted literals made of word characters, so a key built at run time is not
        /// checked.
        /// </summary>
        private static readonly Regex Reader = new Regex(@"(?:[Rr]eader\s*\[\s*|ReplaceWithParameters\(\s*)""(\w+)""");
        /// <summary>
        /// The lazy [^;]*? skips earlier arguments within one statement, so in DetermineTitle(x,
        /// "Key") the group captures Key.
        /// </summary>
        private static readonly Regex HandedOn = new Regex(
            @"(?:ErrorDialogResult\(\s*|CompleteFailedQueue\(\s*|\b(?:Title|Description) = |(?:FromActiveDemInfo|DetermineTitle)\([^;]*?,\s*)""(\w+)""");

        [Fact]
        public void Every_key_the_parts_look_up_is_in_the_shipped_texts()
        {
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up from the test output folder until it reaches the one holding the solution
            // file, which makes this test depend on running inside the source tree.
            while (!File.Exists(Path.Combine(root.FullName, "Obrabex.sln")))
                root = root.Parent;
            // Paths are tested relative to the root, so obj, bin and tests folders below it are
            // skipped. Reader matches count only in .cs files that mention DynamicTextControl.
            var keys = root.EnumerateFiles("*.*", SearchOption.AllDirectories)
                .Where(f => (f.Extension == ".xaml" || f.Extension == ".cs") && !Regex.IsMatch(f.FullName.Substring(root.FullName.Length), @"[\\/](obj|bin|tests)[\\/]"))
                .Select(f => new { f.Extension, Text = File.ReadAllText(f.FullName) })
                .SelectMany(f => f.Extension == ".xaml" ? Xaml.Matches(f.Text).Cast<Match>()
                    : HandedOn.Matches(f.Text).Cast<Match>().Concat(f.Text.Contains("DynamicTextControl") ? Reader.Matches(f.Text).Cast<Match>() : Enumerable.Empty<Match>()))
                .Select(m => m.Groups[1].Value).Distinct().ToList();

            var builder = new ContainerBuilder();
            builder.AddDynamicTextControl();
            using (builder.Build())
            {
                // This guards against an empty scan that would make the next assertion pass
                // trivially.
                Assert.Contains("WpfSignInRequired", keys);
                // Any key whose lookup returns the "$" form is missing from every shipped text.
                Assert.Empty(keys.Where(k => FileReaderCache.ObrabexFileReader[k] == "$" + k));
            }
        }

        [Fact]
        public void Later_files_override_earlier_ones()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // The reader picks culture files from the current UI culture, so the culture is set to
            // de-CH and restored in finally.
            var culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                File.WriteAllText(Path.Combine(dir, "Texts.txt"), "A=default\nB=default\nC=default\nD=default\n");
                File.WriteAllText(Path.Combine(dir, "Texts.de.txt"), "B=de\nC=de\nD=de\n");
                File.WriteAllText(Path.Combine(dir, "Texts.de-CH.txt"), "C=de-CH\nD=de-CH\n");
                File.WriteAllText(Path.Combine(dir, "Texts.custom.txt"), "D=custom\n");
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-CH");
                var reader = new ObrabexFileReader(new ObrabexFileLoader(new Folder { Path = dir }));
                // Each key takes its value from the last layer defining it: A only in default, B
                // from de, C from de-CH, D from custom.
                Assert.Equal("default de de-CH custom", $"{reader["A"]} {reader["B"]} {reader["C"]} {reader["D"]}");
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Lines_keys_links_and_escapes_are_read_by_the_file_rules()
        {
            // Lines starting with # or //, lines without '=', and blank lines are skipped. Name is
            // overridden by the custom layer.
            var reader = new ObrabexFileReader(new Texts
            {
                Default = "# Skipped=1\n// Skipped=2\nno equals sign\n\nName=Ann\nGreet = Hi [[Name]] and [[Gone]]\\r\\nBye\nEq=a=b",
                Custom = "Name=Bob"
            });
            // The key is found without its trailing space, but the value keeps its leading space.
            // [[Name]] takes the custom value, so links resolve after all layers merge. [[Gone]]
            // becomes $Gone, and the literal \r\n becomes Environment.NewLine.
            Assert.Equal(" Hi Bob and $Gone" + Environment.NewLine + "Bye", reader["Greet"]);
            // Only the first '=' splits key from value.
            Assert.Equal("a=b", reader["Eq"]);
            // Skipped comment lines are never stored, so looking up their text gives the "$" form.
            Assert.Equal("$# Skipped", reader["# Skipped"]);
            Assert.Equal("$// Skipped", reader["// Skipped"]);
        }
    }
}
