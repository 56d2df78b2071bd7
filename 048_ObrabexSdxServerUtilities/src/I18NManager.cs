/*
 * Reads the enabled UI cultures from configuration, maps full culture names and their language
 * prefixes to CultureInfo objects, and resolves requested names or Accept-Language headers against
 * that map. Inject swaps the cached ResourceManager of generated resource classes for a
 * CompoundResourceManager. That manager merges resource files from the configured directory over
 * the compiled resources and caches one merged set per culture. RunInCulture records a culture
 * through LogicalFlow, and while that scope is open the compound managers use it instead of the
 * culture they are asked for. When the feature is disabled, the lookup methods return null.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Server.Utilities.Config;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;

namespace Obrabex.Sdx.Server.Utilities
{
    public class I18NManager
    {
        private readonly bool _enabled;
        private readonly string _directory;
        /// <summary>
        /// Case-insensitive map from full names and language prefixes to cultures; a prefix points
        /// at the first listed culture of that language.
        /// </summary>
        private readonly Dictionary<string, CultureInfo> _cultures = new Dictionary<string, CultureInfo>(StringComparer.OrdinalIgnoreCase);
        private readonly CultureInfo _defaultCulture;

        /// <summary>
        /// Marker placed on the logical flow by RunInCulture; each instance gets its own Id.
        /// </summary>
        public class LogicalFlowCulture : ILogicalOperation
        {
            public Guid Id { get; } = Guid.NewGuid();

            public LogicalFlowCulture(CultureInfo ci)
            {
                Culture = ci;
            }

            public CultureInfo Culture { get; }
        }

        /// <summary>
        /// The first culture listed becomes the default. With nothing listed, or with the feature
        /// disabled, the thread's current UI culture at construction time is used.
        /// </summary>
        public I18NManager(I18NElement config, string defaultDirectory = null)
        {
            _enabled = config.Enabled;
            _directory = config.Directory;
            if (String.IsNullOrEmpty(_directory))
                _directory = defaultDirectory;

            _defaultCulture = null;

            if (_enabled)
            {
                // Entries are split on semicolons or commas and trimmed; a "*" entry is expanded
                // in place below.
                var uiCultureAry = splitList(config.UICultures);

                if (uiCultureAry.Any(x => x == "*"))
                {
                    // Candidates are the names of folders under the calling assembly's directory
                    // that hold any *.resources.dll, which is the satellite-assembly layout, so
                    // bin\de\X.resources.dll yields "de".
                    var candidateCultures = Directory.GetFiles(Path.GetDirectoryName(new Uri(Assembly.GetCallingAssembly().CodeBase).LocalPath), "*.resources.dll", SearchOption.AllDirectories)
                        .Select(x => Path.GetFileName(Path.GetDirectoryName(x))).Distinct().ToArray();

                    var uiCultureList = new List<string>();

                    foreach (var c in uiCultureAry)
                    {
                        if (c != "*")
                        {
                            uiCultureList.Add(c);
                        }
                        else
                        {
                            // Any other failure while expanding ends the expansion silently and
                            // keeps the cultures added so far.
                            try
                            {
                                foreach (var cc in candidateCultures)
                                {
                                    try
                                    {
                                        // Used only as a validity test: folder names that are not
                                        // cultures throw CultureNotFoundException and are skipped.
                                        var culture = CultureInfo.GetCultureInfo(cc);

                                        // Expansion keeps list order and drops names already
                                        // present, compared ignoring case, such as a culture also
                                        // listed explicitly before the star.
                                        if (!uiCultureList.Contains(cc, StringComparer.OrdinalIgnoreCase))
                                        {
                                            uiCultureList.Add(cc);
                                        }
                                    }
                                    catch (CultureNotFoundException)
                                    {
                                        continue;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                    uiCultureAry = uiCultureList.ToArray();
                }

                foreach (var tag in uiCultureAry)
                {
                    // An unknown explicit tag makes this constructor throw, so construction fails.
                    var ci = new CultureInfo(tag);
                    if (_defaultCulture == null)
                        _defaultCulture = ci;
                    _cultures[ci.Name] = ci;
                    // With "de-AT;de-DE" the map stores de-AT, de (pointing at de-AT) and de-DE;
                    // the later de-DE does not replace the de prefix.
                    var parts = ci.Name.Split('-');
                    if (parts.Length >= 2 && !_cultures.ContainsKey(parts[0]))
                    {
                        _cultures[parts[0]] = ci;
                    }
                }
            }

            if (_defaultCulture == null)
                _defaultCulture = CultureInfo.CurrentUICulture;
        }

        public bool IsEnabled { get { return _enabled; } }

        /// <summary>
        /// True for null, for empty, and for any name beginning with "en" ignoring case, such as
        /// en-GB.
        /// </summary>
        public static bool IsEnglishOrInvariant(string culture)
        {
            return string.IsNullOrEmpty(culture) || culture.StartsWith("en", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Strips subtags from the right until a name matches, so zh-Hant-TW tries zh-Hant-TW, then
        /// zh-Hant, then zh. Returns null when nothing matches, when name is null, or when the
        /// feature is disabled.
        /// </summary>
        public CultureInfo FindUICulture(string name)
        {
            if (!_enabled)
                return null;

            CultureInfo ci = null;
            if (name != null)
            {
                while (!_cultures.TryGetValue(name, out ci) && name.Contains('-'))
                    name = name.Substring(0, name.LastIndexOf('-'));
            }
            return ci;
        }

        /// <summary>
        /// The same CultureInfo can appear twice, once under its full name and once under its
        /// language prefix.
        /// </summary>
        public IEnumerable<CultureInfo> Cultures { get { return _cultures.Values; } }

        public CultureInfo DefaultUICulture { get { return _defaultCulture; } }

        /// <summary>
        /// Lazily yields each tag with its q value. The q value defaults to 1.0, and a q value that
        /// fails to parse becomes 0. For example, "fr-CH, fr;q=0.9, *;q=0.1" yields (fr-CH, 1) and
        /// (fr, 0.9); the one-character * and any empty entries are skipped.
        /// </summary>
        public IEnumerable<KeyValuePair<string, double>> ParseAcceptLanguage(string acceptLanguage)
        {
            foreach (var lang in (acceptLanguage ?? string.Empty).Split(','))
            {
                var parts = lang.Split(';');
                var culture = parts[0].Trim();
                if (culture.Length < 2)
                    continue;
                double quality = 1.0;
                foreach (var z in parts.Skip(1))
                {
                    var pos = z.IndexOf("q=", StringComparison.OrdinalIgnoreCase);
                    if (pos != -1)
                        double.TryParse(z.Substring(pos + 2), NumberStyles.Number, CultureInfo.InvariantCulture, out quality);
                }
                yield return new KeyValuePair<string, double>(culture, quality);
            }
        }

        /// <summary>
        /// Highest q comes first, and because OrderByDescending is stable, ties keep header order.
        /// The first entry that FindUICulture resolves wins, so "it;q=0.9, de-CH" with de-DE
        /// configured returns de-DE through the de prefix.
        /// </summary>
        public CultureInfo FindUICultureFromAcceptLanguage(string acceptLanguage)
        {
            if (!_enabled)
                return null;

            return ParseAcceptLanguage(acceptLanguage)
                .OrderByDescending(x => x.Value)
                .Select(langs => new { langs, culture = FindUICulture(langs.Key) })
                .Where(a => a.culture != null)
                .Select(a => a.culture)
                .FirstOrDefault();
        }

        /// <summary>
        /// Lays resource files from the configured directory over the compiled resources, building
        /// one merged ResourceSet per culture and parent-fallback flag.
        /// </summary>
        [Serializable]
        private class CompoundResourceManager : ResourceManager
        {
            [NonSerialized]
            private readonly Dictionary<string, ResourceSet> _map = new Dictionary<string, ResourceSet>();

            private readonly ResourceManager _override;
            private readonly ResourceManager _base;
            private readonly string _name;

            public CompoundResourceManager(string name, ResourceManager overrideManager, ResourceManager baseManager)
            {
                _name = name;
                _override = overrideManager;
                _base = baseManager;
            }

            public override string ToString()
            {
                return string.Format("CompoundResourceManager({0},{1})", _override, _base);
            }

            public override string BaseName { get { return _base.BaseName; } }

            public override bool IgnoreCase { get { return _base.IgnoreCase; } set { _base.IgnoreCase = value; } }

            public override System.Type ResourceSetType { get { return (_override ?? _base).ResourceSetType; } }

            protected override ResourceSet InternalGetResourceSet(CultureInfo culture, bool createIfNotExists, bool tryParents)
            {
                // A culture set through RunInCulture takes precedence over the requested one.
                culture = LogicalFlow.LastOrDefault<LogicalFlowCulture>()?.Culture ?? culture;

                ResourceSet rs;
                // The cache key looks like "de-DE:True". The lock guards only map access, so two
                // threads that miss together may both build a set, and the later write stays.
                var key = culture.Name + ":" + tryParents.ToString();
                lock (_map)
                {
                    if (_map.TryGetValue(key, out rs))
                        return rs;
                }

                ResourceSet overrides = null;
                ResourceSet neutral = null;
                // The override manager is optional; a missing file there is treated as no set
                // rather than as an error.
                if (_override != null)
                {
                    try { overrides = _override.GetResourceSet(culture, false, tryParents); } catch (MissingManifestResourceException) { overrides = null; }
                    // Invariant sets are fetched only for specific cultures; neutral cultures such
                    // as de skip them.
                    try { neutral = culture.IsNeutralCulture ? null : _override.GetResourceSet(CultureInfo.InvariantCulture, true, tryParents); } catch (MissingManifestResourceException) { neutral = null; }
                }

                ResourceSet defaulted;
                try { defaulted = _base.GetResourceSet(culture, true, tryParents); } catch (MissingManifestResourceException) { defaulted = null; }
                var neutralDefaulted = culture.IsNeutralCulture ? null : _base.GetResourceSet(CultureInfo.InvariantCulture, true, tryParents);

                using (var stream = new MemoryStream())
                using (var writer = new ResourceWriter(stream))
                {
                    // Key matching follows the compiled manager's IgnoreCase setting.
                    var keys = new HashSet<string>(_base.IgnoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
                    // The order sets precedence and the first key wins: override culture, compiled
                    // culture, override invariant, compiled invariant. A key found both in an
                    // override file and in the compiled resources takes the file's value.
                    foreach (var rsi in new[] { overrides, defaulted, neutral, neutralDefaulted })
                    {
                        if (rsi != null)
                        {
                            foreach (DictionaryEntry e in rsi)
                            {
                                var k = (string)e.Key;
                                if (!keys.Contains(k))
                                {
                                    keys.Add(k);
                                    writer.AddResource(k, e.Value);
                                }
                            }
                        }
                    }
                    writer.Generate();
                    // Rewinds the stream so the ResourceSet reads the generated resources from the
                    // start.
                    stream.Position = 0;
                    rs = new ResourceSet(stream);

                    lock (_map)
                        _map[key] = rs;

                    return rs;
                }
            }

            /// <summary>
            /// Without a flow culture this defers to the base lookup for the current UI culture,
            /// which still reaches the merged sets through InternalGetResourceSet.
            /// </summary>
            public override string GetString(string name)
            {
                var culture = LogicalFlow.LastOrDefault<LogicalFlowCulture>()?.Culture;
                if (culture == null)
                {
                    return base.GetString(name);
                }
                return this.GetString(name, culture);
            }

            public override string GetString(string name, CultureInfo culture)
            {
                culture = LogicalFlow.LastOrDefault<LogicalFlowCulture>()?.Culture ?? culture;
                return base.GetString(name, culture);
            }

            public override void ReleaseAllResources()
            {
                _override?.ReleaseAllResources();
                _base.ReleaseAllResources();
            }
        }

        /// <summary>
        /// Targets classes generated from .resx files. It reads the static ResourceManager
        /// property, which creates the default manager if needed, then overwrites the private
        /// resourceMan field so later reads of the property return the compound manager.
        /// </summary>
        public void Inject(bool force, params System.Type[] types)
        {
            // Without an existing directory nothing changes unless force is set. With force, a
            // compound manager with no override is still installed, so RunInCulture still
            // redirects lookups.
            bool useNothing = string.IsNullOrEmpty(_directory) || !Directory.Exists(_directory);
            if (!force && useNothing)
                return;

            foreach (var type in types)
            {
                // Accepts a public or non-public static property; a type lacking it or the
                // resourceMan field is rejected with ArgumentException.
                var pi = type.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.Public | BindingFlags.GetProperty) ??
                         type.GetProperty("ResourceManager", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetProperty);

                var dfi = type.GetField("resourceMan", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField);
                if (pi == null || dfi == null)
                {
                    throw new ArgumentException("Type " + type.FullName + " is not a generated resource type");
                }

                // Read before the field is replaced, so the compound manager wraps the compiled
                // manager and not itself.
                var defaultRM = (ResourceManager)pi.GetValue(null);
                // The file-based lookup uses the short type name, so it expects files such as
                // Strings.resources and Strings.de.resources in the directory.
                var overrideRM = useNothing ? null : ResourceManager.CreateFileBasedResourceManager(type.Name, _directory, null);
                var customRM = new CompoundResourceManager(type.Name, overrideRM, defaultRM);

                dfi.SetValue(null, customRM);
            }
        }

        public void Inject(params System.Type[] types)
        {
            this.Inject(false, types);
        }

        /// <summary>
        /// The culture scope opens before the null check and is disposed when the action returns or
        /// throws; a null action does nothing.
        /// </summary>
        public void RunInCulture(CultureInfo ci, Action action)
        {
            using (new LogicalFlow(new LogicalFlowCulture(ci)))
            {
                if (action == null)
                    return;
                action();
            }
        }

        /// <summary>
        /// False for names that fail to construct, including null, and for user-defined custom
        /// cultures.
        /// </summary>
        public static bool IsKnownCultureName(string cultureName)
        {
            try
            {
                CultureInfo ci = new CultureInfo(cultureName);
                return (ci.CultureTypes & CultureTypes.UserCustomCulture) != CultureTypes.UserCustomCulture;
            }
            catch { }
            return false;
        }

        private static string[] splitList(string z)
        {
            return splitList(z, ';', ',');
        }

        /// <summary>
        /// Null input yields null rather than an empty array. For example, " en-US ; ,de" gives
        /// ["en-US", "de"]: entries are trimmed only when they begin or end with whitespace, and
        /// blank ones are dropped.
        /// </summary>
        private static string[] splitList(string z, params char[] separators)
        {
            if (z == null)
                return null;
            var retval = new List<string>();
            foreach (var z1 in z.Split(separators, StringSplitOptions.RemoveEmptyEntries))
            {
                if (z1.Length == 0)
                    continue;
                var q = z1;
                if (Char.IsWhiteSpace(z1[0]) || Char.IsWhiteSpace(z1[z1.Length - 1]))
                    q = z1.Trim();
                if (q.Length == 0)
                    continue;
                retval.Add(q);
            }
            return retval.ToArray();
        }
    }
}
