using System;
using System.Collections.Generic;
using System.Configuration;
using System.Xml;
using System.Linq;

namespace Obrabex.Sdx.Common
{
    /// <summary>
    /// Provides application settings stored in a XML file
    /// A Sdx.Net impelmentation of LocalSettingsProvider
    /// </summary>
    public class SdxSettingsProvider : SettingsProvider, IApplicationSettingsProvider
    {
        #region Fields

        private string _appName;
        private SdxSettingsStorage _storage;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets or sets the name of the application whose settings are stored
        /// </summary>
        public override string ApplicationName
        {
            get { return _appName; }
            // Spaces are replaced because the name becomes an XML element name in the settings
            // file; a null name throws here rather than later.
            set { _appName = Normalize(value); }
        }

        #endregion Properties

        #region Private Functions

        /// <summary>
        /// Replaces spaces with underscores as element names in the switch settings XML file cannot contain spaces.
        /// </summary>
        /// <param name="value">The AppName to normalise</param>
        /// <returns>The normalied string</returns>
        private static string Normalize(string value)
        {
            return value.Replace(' ', '_');
        }

        /// <summary>
        /// Get the settings from local storage.
        /// This functionality assumes only uses user scoped settings.
        /// </summary>
        /// <param name="context">The SettingsContext</param>
        /// <param name="collection">The SettingCollection to 
        /// retrieve settings for</param>
        /// <returns>A collection of retrieved settings</returns>
        public override SettingsPropertyValueCollection GetPropertyValues(System.Configuration.SettingsContext context, System.Configuration.SettingsPropertyCollection collection)
        {
            var values = new SettingsPropertyValueCollection();
            // Reads the whole application node once so each property is looked up in memory rather
            // than in the document.
            Dictionary<string, StoredSettings> storedSettings = Storage.ReadSettings(_appName);

            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property);

                // Properties that are not user scoped are still added to the result, only with no
                // value filled in.
                if (IsUserScoped(property))
                {
                    // A stored value wins over the default; a property with neither keeps a null
                    // serialized value.
                    if (storedSettings.ContainsKey(property.Name))
                    {
                        // Xml values are taken with InnerXml, so the markup written by SerializeToXml
                        // comes back unchanged; other values were written as text and InnerText
                        // gives them back unescaped.
                        StoredSettings stored = storedSettings[property.Name];
                        string element = stored.SerializeAs == SettingsSerializeAs.Xml ? stored.Value.InnerXml : stored.Value.InnerText;
                        value.SerializedValue = element;
                    }
                    else if (property.DefaultValue != null)
                    {
                        value.SerializedValue = property.DefaultValue;
                    }
                    // Freshly loaded values are marked clean so a save straight after a load
                    // writes nothing.
                    value.IsDirty = false;
                }

                values.Add(value);
            }

            return values;
        }

        /// <summary>
        /// Saves the specified settings.
        /// </summary>
        /// <param name="context">The SettingsContext</param>
        /// <param name="collection">List of settings to save</param>
        public override void SetPropertyValues(System.Configuration.SettingsContext context, System.Configuration.SettingsPropertyValueCollection collection)
        {
            var settings = new Dictionary<string, StoredSettings>();

            foreach (SettingsPropertyValue value in collection)
            {
                // Only save settings if they're from the current application and if they've been marked as dirty
                if (value.IsDirty && value.SerializedValue != null && IsUserScoped(value.Property))
                {
                    // Get serialized value
                    var setting = new StoredSettings(value.Property.SerializeAs, SerializeToXml(value.Property, value));

                    // Add throws on a duplicate name; the collection normally holds each setting
                    // name once.
                    settings.Add(value.Name, setting);
                }
            }

            // Skipping an empty write avoids rewriting the file and taking its lock when nothing
            // changed.
            if (settings.Count > 0)
                Storage.WriteSettings(_appName, settings);
        }

        #endregion Private Fuunctions

        #region Public Functions

        /// <summary>
        /// Initializes the provider, using a default name if none is given
        /// </summary>
        /// <param name="name">Short name of the provider to use.</param>
        /// <param name="config">The provider configuration.</param>
        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
        {
            // The provider base class rejects an empty name, so a fixed name is supplied when none
            // is configured.
            if (String.IsNullOrEmpty(name))
                name = "SdxSettingsProvider";

            base.Initialize(name, config);
        }

        #endregion Public Functions

        /// <summary>
        /// Determines whether the specified setting scope is user
        /// </summary>
        /// <param name="property">The setting</param>
        /// <returns>True if user scoped, else false</returns>
        private static bool IsUserScoped(SettingsProperty property)
        {
            // Only the presence of the attribute is checked; application scoped settings fall
            // through as not user scoped.
            return property.Attributes[typeof(UserScopedSettingAttribute)] != null;
        }

        /// <summary>
        /// Serializes the given setting to XML.
        /// </summary>
        /// <param name="property">The setting to serialize</param>
        /// <param name="value">The setting value to serialize</param>
        /// <returns>A XML element representing the specified setting</returns>
        private static XmlNode SerializeToXml(SettingsProperty property, SettingsPropertyValue value)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement element = doc.CreateElement("value");

            // String serialized values are used as they are; only binary values need converting to
            // text.
            string stringValue = value.SerializedValue as string;

            if (stringValue == null && property.SerializeAs == SettingsSerializeAs.Binary)
            {
                // Binary values become Base64 so they can sit in the XML as plain text, for
                // example the bytes 1, 2, 3 become "AQID".
                var buffer = value.SerializedValue as byte[];
                if (buffer != null)
                    stringValue = Convert.ToBase64String(buffer);
            }

            // A null value is stored as an empty element rather than failing when it is set below.
            if (stringValue == null) 
                stringValue = String.Empty;

            //This is XmlDocument doc's design defect:
            //The element.InnerXML is of type String and the value is "<?xml version="1.0" encoding="utf-8"?><Token>XXXXX</Token>"
            //However, the new element's internal structure is more like: <Element <?xml version="1.0" encoding="utf-8"?> <Token>XXXXX</Token> </Element>
            //Because <Element>'s internal XML structure is incorrect and would no be serialized in a stringWriter, then we need a 
            //simple little trick to solve expecting string casting excepition. 

            // Only Xml values are markup; other values are plain text, which InnerXml would parse.
            if (property.SerializeAs == SettingsSerializeAs.Xml)
                element.InnerXml = stringValue;
            else
                element.InnerText = stringValue;
            XmlNode childNode = null;
            // Only the first XML declaration child is looked for, since assigning InnerXml can
            // keep one inside the element.
            foreach (XmlNode node in element.ChildNodes)
            {

                //If this node is a Nested Child, then we save this child and remove it from <Element>'s internal structure.
                if(node.NodeType == XmlNodeType.XmlDeclaration)
                {
                    childNode = node;
                    break;
                }
            }

            // The declaration is removed so the element can be written inside the settings
            // document, where a nested declaration is not allowed.
            if (childNode != null)
            {
                //<Element>'s internal XML structure now should be a correct string.
                element.RemoveChild(childNode);
            }

            return element;
        }

        /// <summary>
        /// Returns the default settings so they can be upgraded
        /// </summary>
        /// <param name="context">Settings context.</param>
        /// <param name="property">The SettingsProperty to get.</param>
        /// <returns><see cref="SettingsPropertyValue"/> from file.</returns>
        public SettingsPropertyValue GetPreviousVersion(SettingsContext context, SettingsProperty property)
        {
            //Do not upgrade, we could implement this when support different versions of stored settings
            return new SettingsPropertyValue(property) { PropertyValue = null };
        }

        /// <summary>
        /// Resets the persisted settings.
        /// </summary>
        /// <param name="context">The application name <see cref="SettingsContext"/>, etc</param>
        public void Reset(SettingsContext context)
        {
            // Removes this application's node from the file; settings of other applications in the
            // same file stay.
            Storage.DeleteSettings(_appName);
        }

        /// <summary>
        /// Does nothing, as there was no previous version to upgrade.
        /// </summary>
        /// <param name="context">
        /// The System.Configuration.SettingsContext describing the current application usage.
        /// </param>
        public void Upgrade(SettingsContext context, SettingsPropertyCollection properties)
        {
        }

        /// <summary>
        /// Gets the settings storage, creating it on first use
        /// </summary>
        internal SdxSettingsStorage Storage
        {
            get
            {
                // The storage is created on first use, so the settings file is only opened when a
                // setting is read, written or reset.
                if (_storage == null)
                {
                    _storage = new SdxSettingsStorage();
                }
                return _storage;
            }
        }
    }
}
