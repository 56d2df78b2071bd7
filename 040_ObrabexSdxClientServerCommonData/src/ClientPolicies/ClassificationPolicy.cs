using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace Obrabex.Sdx.ClientServer.CommonData.ClientPolicies
{
    /// <summary>Security labels the user can give a message or package, and the defaults per application.</summary>
    [Serializable]
    [XmlRoot(ElementName = "ClassificationPolicy", Namespace = Namespaces.ClientPolV1)]
    [PolicyType("ClassificationPolicy")]
    public class ClassificationPolicy : Policy
    {
        public List<SecurityLabel> Labels = new List<SecurityLabel>();
        public string DefaultLabelId;
        public string DefaultEmailLabelId;
        public string DefaultReplyLabelId;
        public bool ShowRestrictions;
        public ClassifierConfiguration Classifier;
    }

    [Serializable]
    [XmlType(Namespace = Namespaces.ClientPolV1)]
    public class ClassifierConfiguration
    {
        public Guid SetupId;
        /// <summary>MinHasher settings string; null means the defaults.</summary>
        public string HashingConfiguration;
    }

    /// <summary>A label; a name ending in '\' is the root of the labels named "Root\Child".</summary>
    [Serializable]
    [XmlType(Namespace = Namespaces.ClientPolV1)]
    public class SecurityLabel
    {
        [XmlAttribute("id")]
        public string Id;
        public string Name;
        public string Description;
        public int Sensitivity;
        public byte[] Icon32;
        public bool ShowInEmailClient;
        public bool ShowInPackager;
        public bool ShowInProperties;
    }

    /// <summary>Client settings as a flat name/value list; names are matched case-insensitively.</summary>
    [Serializable]
    [XmlRoot(ElementName = "SettingsPolicy", Namespace = Namespaces.ClientPolV1)]
    [PolicyType("SettingsPolicy")]
    public class SettingsPolicy : Policy
    {
        public List<NameValue> Parameters = new List<NameValue>();

        public string GetString(string name) =>
            Parameters?.Find(x => string.Equals(x.Name, name, StringComparison.OrdinalIgnoreCase))?.Value;

        /// <summary>Null when the setting is missing or not a number.</summary>
        public int? GetInt(string name) =>
            int.TryParse(GetString(name)?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : (int?)null;

        public long? GetLong(string name) =>
            long.TryParse(GetString(name)?.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : (long?)null;
    }
}
