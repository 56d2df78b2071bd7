using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Xml;

namespace Obrabex.Sdx.Common
{
    /// <summary>
    /// Manages reading/writing settings
    /// </summary>
    internal class SdxSettingsStorage
    {
        /// <summary>
        /// One file holds every application's settings, each under its own element below the root.
        /// </summary>
        private const string FILE_NAME = "switchsettings.xml";

        private readonly XmlDocument _document;

        private XmlEscaper _escaper;

        /// <summary>
        /// Initializes a new instance of the SdxSettingsStorage class.
        /// </summary>
        public SdxSettingsStorage()
        {
            // The whole file is loaded once; later changes from other processes are not seen by
            // this instance.
            _document = OpenSettingsDocument();
        }

        /// <summary>
        /// Updates all the specified settings.
        /// </summary>
        /// <param name="appname">The application the settings are for</param>
        /// <param name="settings">The settings to update</param>
        public void WriteSettings(string appname, IDictionary<string, StoredSettings> settings)
        {
            foreach (KeyValuePair<string, StoredSettings> setting in settings)
            {
                WriteSetting(appname, setting.Key, setting.Value);
            }

            // The document is saved once after all settings are written, not once per setting.
            SaveDocument();
        }

        /// <summary>
        /// Reads all the settings.
        /// </summary>
        /// <param name="appname">The provider to read settings for</param>
        /// <returns>List of settings</returns>
        public Dictionary<string, StoredSettings> ReadSettings(string appname)
        {
            var settings = new Dictionary<string, StoredSettings>();
            // Passing false means reading never adds an application node to the document.
            XmlNode applicationNode = GetApplicationNode(appname, false);

            if (applicationNode != null)
            {
                foreach (XmlNode node in applicationNode.ChildNodes)
                {
                    

                    var setting = SettingsSerializeAs.String;
                    var serializeAsAttr = node.Attributes["serializeAs"];
                    if (serializeAsAttr != null)
                    {
                        // Enum.Parse throws if the attribute holds a name that SettingsSerializeAs
                        // does not define.
                        setting = (SettingsSerializeAs)Enum.Parse(typeof(SettingsSerializeAs), serializeAsAttr.InnerText);
                    }
                    // Each child element is keyed by its element name; a second element with the
                    // same name makes Add throw.
                    settings.Add(node.Name, new StoredSettings(setting, node));
                }
            }

            return settings;
        }
        /// <summary>
        /// Deletes all the settings for the given application.
        /// </summary>
        /// <param name="appName">The application to delete the settings for</param>
        public void DeleteSettings(string appName)
        {
            XmlNode node = GetApplicationNode(appName, false);

            // Nothing is saved when the application has no node, so resetting unknown settings
            // leaves the file untouched.
            if (node != null)
            {
                // Settings found, delete them
                _document.FirstChild.RemoveChild(node);
                SaveDocument();
            }
        }
        /// <summary>
        /// Updates the specified setting
        /// </summary>
        /// <param name="appname">The application the setting is for</param>
        /// <param name="name">The name of the setting</param>
        /// <param name="setting">The setting valud to write</param>
        private void WriteSetting(string appname, string name, StoredSettings setting)
        {
            XmlNode application = GetApplicationNode(appname, true);
            // An existing element is reused so writing the same setting again updates it instead
            // of adding a duplicate.
            XmlNode node = application[name];
            if (node == null)
            {
                node = _document.CreateElement(name);
                application.AppendChild(node);
            }
            var capabilityAttrib = node.Attributes["serializeAs"];
            if(capabilityAttrib == null)
            {
                capabilityAttrib = _document.CreateAttribute("serializeAs");
                node.Attributes.Append(capabilityAttrib);
            }
            // The serialization kind is stored beside the value so ReadSettings can restore it.
            capabilityAttrib.InnerText = setting.SerializeAs.ToString();

            // InnerXml keeps the markup built by SerializeToXml instead of escaping it a second
            // time.
            node.InnerXml = setting.Value.InnerXml;
        }

        /// <summary>
        /// Reads the specified setting.
        /// </summary>
        /// <param name="appname">The application the setting is for</param>
        /// <param name="value">The settings to read</param>
        /// <returns>The value of the specified setting</returns>
        private SettingsPropertyValue ReadSetting(string appname, SettingsPropertyValue value)
        {
            XmlNode application = GetApplicationNode(appname, false);
            var pValue = new SettingsPropertyValue(value.Property);
            if (application != null)
            {
                XmlNode node = application[value.Name];
                if (node != null)
                {
                    pValue.SerializedValue = node.InnerText;
                }
            }

            return pValue;
        }

        /// <summary>
        /// Gets the configuration node for the given provider
        /// </summary>
        /// <param name="appname">The application to get</param>
        /// <param name="create">True to create the node if it doesn't exists</param>
        /// <returns>The XmlNode</returns>
        private XmlNode GetApplicationNode(string appname, bool create)
        {
            // FirstChild is taken to be the root element; a file starting with a declaration or
            // comment would break this lookup.
            XmlNode application = _document.FirstChild[appname];
            if (application == null && create)
                application = AddApplicationNode(appname);

            return application;
        }

        /// <summary>
        /// Adds a new node for the given provider
        /// </summary>
        /// <param name="appname">The application to add the node for</param>
        /// <returns>XmlNode</returns>
        private XmlNode AddApplicationNode(string appname)
        {
            XmlNode application = _document.CreateElement(appname);
            _document.FirstChild.AppendChild(application);

            return application;
        }

        /// <summary>
        /// Opens a file stream for the settings.xml file and creates an xml document object
        /// </summary>
        /// <returns>Xml document conatining settings</returns>
        private XmlDocument OpenSettingsDocument()
        {
            var documment = new XmlDocument();
            // With the resolver cleared, loading the file never fetches external entities or DTDs.
            documment.XmlResolver = null;
            if (File.Exists(GetSettingsFileName()))
            {
                documment.Load(GetSettingsFileName());
            }
            else
            {
                // A missing file starts as an empty root element and is only written to disk on
                // the first save.
                XmlNode root = documment.CreateElement("switchsettings");
                documment.AppendChild(root);
            }

            return documment;
        }

        /// <summary>
        /// Returns the file name for the user's settings xml file
        /// </summary>
        /// <returns>full path to settings file</returns>
        private static string GetSettingsFileName()
        {
            // Construct a path to this user's local settings directory and combine it with 
            // this applications name.
            string userSettingsDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrabex");

            // The folder is created here because XmlDocument.Save does not create missing folders.
            if (Directory.Exists(userSettingsDirectory) == false)
                Directory.CreateDirectory(userSettingsDirectory);

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Obrabex\" + FILE_NAME);
        }

        /// <summary>
        /// Saves the settings xml file
        /// </summary>
        private void SaveDocument()
        {
            String settingsPath = GetSettingsFileName();

            using (SdxFileLock fileMutex = new SdxFileLock(settingsPath))
            {
                // The file is locked so processes sharing this settings file do not write it at
                // the same time; after 2000 ms the save is abandoned.
                if (fileMutex.Enter(2000 /*msec*/))
                {
                    _document.Save(settingsPath);
                    fileMutex.Leave();
                }
                else
                {
                    // A failed save is only traced, so the changes stay in memory and can be lost.
                    Trace.WriteLine("Failed to save settings lock timedout");
                }
            }
        }

        private XmlEscaper Escaper
        {
            get
            {
                if(_escaper == null)
                {
                    _escaper = new XmlEscaper();
                }
                return _escaper;
            }
        }

        /// <summary>
        /// A class that will escape illega xml characters
        /// </summary>
        private class XmlEscaper
        {
            private readonly XmlDocument _doc;
            private readonly XmlElement _temp;

            public XmlEscaper()
            {
                _doc = new XmlDocument();
                _temp = _doc.CreateElement("temp");
            }

            public string Escape(string xmlString)
            {
                if (String.IsNullOrEmpty(xmlString)) 
                    return xmlString;

                // Setting InnerText and reading InnerXml makes the XML classes do the escaping,
                // for example "a<b" becomes "a&lt;b".
                _temp.InnerText = xmlString;
                return _temp.InnerXml;
            }
        }
    }
    /// <summary>
    /// Represents a setting stored by the Storage provider
    /// </summary>
    internal struct StoredSettings
    {
        public SettingsSerializeAs SerializeAs { get; private set; }
        public XmlNode Value { get; private set; }

        /// <summary>
        /// Initializes a new instance of the StoredSettings struct.
        /// </summary>
        public StoredSettings(SettingsSerializeAs serializeAs, XmlNode value) : this()
        {
            SerializeAs = serializeAs;
            Value = value;
        }
    }
}
