using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.Web;
using System.Web.Configuration;
using System.Xml;

namespace Obrabex.Sdx.Server.Utilities
{
    // When a class inherits from ConfigurationSectionWithGetSection<T>  it can do configSection.GetSection() to
    //  get the <configSection> with a the default name of T's name (if not <configSection> is defined with the custom name on the class decoration ).
    // It can be a web section or a normal one
    public class ConfigurationSectionWithGetSection<T> : ConfigurationSection where T : ConfigurationSection, new()
    {
        /// <summary>
        /// Cache per closed generic type, keyed by the section name, so each section is read from
        /// configuration at most once per app domain.
        /// </summary>
        static readonly Dictionary<string, T> s_sections = new Dictionary<string, T>();
        static readonly object s_lock = new object();

        public static string DefaultSectionName => s_defaultSectionName.Value;
        static readonly Lazy<string> s_defaultSectionName = new Lazy<string>(() =>
        {
            return typeof(T).GetCustomAttribute<ConfigurationSectionDefaultNameAttribute>(false)?.DefaultSectionName
                ?? typeof(T).Name;
        });

        /// <summary>
        /// Only the lookup is locked, so two threads can both miss and both read the section; the
        /// second write simply overwrites the same entry.
        /// </summary>
        static T findCachedSection(string definedName)
        {
            lock (s_lock)
                if (s_sections.TryGetValue(definedName, out T section))
                    return section;
            return null;
        }

        static void addCachedSection(string definedName, T section)
        {
            lock (s_lock)
            {
                if (s_sections != null)
                    s_sections[definedName] = section;
            }
        }

        public static T DefaultSection => GetSection(DefaultSectionName, false);

        public static T DefaultSectionOrNull => GetSection(DefaultSectionName, true);


        // .config or web.config, with or without environment (in the config file).
        public static T GetSection(string definedName, bool nullIfNotFound)
        {
            // A null or empty name falls back to the attribute's default name, or else to T's type
            // name.
            if (string.IsNullOrEmpty(definedName)) definedName = DefaultSectionName;
            var section = findCachedSection(definedName);
            if (section == null)
            {
                string whereToLook = ".config";
                string fullSecName = null;
                // IIS Is set in EsvcHost. This is not IIS. So use EsvcHost surrogate. Yes, IIS/Hosting is not unified.
                fullSecName = AppDomain.CurrentDomain.GetData("ESvcHost.ConfigGroupName") as string;
                // Within an HTTP request the web configuration hierarchy is read; otherwise the
                // application .config is used.
                if (HttpContext.Current == null)
                {
                    if (fullSecName != null)
                        section = ConfigurationManager.GetSection(fullSecName + "/" + definedName) as T;
                    if (section == null)
                        section = ConfigurationManager.GetSection(definedName) as T;
                }
                else
                {
                    if (fullSecName != null)
                        section = WebConfigurationManager.GetSection(fullSecName + "/" + definedName) as T;
                    if (section == null)
                        section = WebConfigurationManager.GetSection(definedName) as T;
                    whereToLook = "web.config";
                }

                if (section == null)
                {
                    // Misses are never cached, so each nullIfNotFound call keeps reading
                    // configuration until the section shows up.
                    if (nullIfNotFound) return null;

                    if (fullSecName != null)
                        throw new ConfigurationErrorsException($"Neither <{definedName}> nor <{fullSecName + "/" + definedName} sections are not defined in {whereToLook}");
                    else
                        throw new ConfigurationErrorsException($"The <{definedName}> section is not defined in {whereToLook}");
                }
                // Only found sections are cached; a later configuration change is not seen for a
                // name that is already cached.
                addCachedSection(definedName, section);
            }
            return section;
        }


        // config must have been read from file using Configuration::Configuration(filePath) - local file (e.g. in console app) instead of the default cached for the app
        public static T GetSection(Configuration config)
        {
            return GetSection(config, DefaultSectionName);
        }
        public static T GetSection(Configuration config, string definedName)
        {
            if (config == null)
                throw new ArgumentNullException(nameof(config), "The Configuration object can not be null.");

            if (string.IsNullOrEmpty(definedName))
                definedName = "someConfiguration"; // we need to pass some string here - can't be empty.

            if (!(config.GetSection(definedName) is T section))
                throw new ConfigurationErrorsException($"The <{definedName}> section is not defined in your .config file!");
            return section;
        }


        // Allows us to pull it from a remote source and deserialize.
        public void Deserialize(XmlReader reader)
        {
            // Moves the reader onto the first element when it starts on something else, such as an
            // XML declaration, since DeserializeSection expects to begin at the section element.
            if (!reader.IsStartElement())
                reader.Read();
            DeserializeSection(reader);
        }


    }
}
