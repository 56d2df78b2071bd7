using System;
using System.IO;
using System.Xml.Serialization;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.SystemTray
{
    /// <summary>The date window and extra restrictions of a package, kept by callers as XML text.</summary>
    [XmlRoot("restrictions")]
    public class PackageRestrictions
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(PackageRestrictions));

        public DateTime? NotBefore { get; set; }
        public DateTime? NotAfter { get; set; }
        public Restriction[] Restrictions { get; set; }

        /// <summary>False, with a null result, when the text is empty or not restrictions XML.</summary>
        public static bool TryParse(string text, out PackageRestrictions restrictions)
        {
            restrictions = null;
            if (string.IsNullOrEmpty(text))
                return false;
            try
            {
                using (var reader = new StringReader(text))
                    restrictions = (PackageRestrictions)Serializer.Deserialize(reader);
            }
            catch (InvalidOperationException)
            {
            }
            return restrictions != null;
        }

        public override string ToString()
        {
            using (var writer = new StringWriter())
            {
                Serializer.Serialize(writer, this);
                return writer.ToString();
            }
        }
    }
}
