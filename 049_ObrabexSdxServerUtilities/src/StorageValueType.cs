/*
 * Describes a kind of stored value by normalized extension, content type and option flags, and
 * converts it to and from a storageType XML element.
 */
using System;
using System.Xml.Linq;

namespace Obrabex.Sdx.Server.Utilities
{
    [Serializable]
    public struct StorageValueType
    {
        public static readonly StorageValueType Auto = new StorageValueType("*", StorageValueTypeOptions.None);
        public static readonly StorageValueType[] AutoTypes = { Auto };

        public readonly string Extension;
        public readonly string ContentType;
        public readonly StorageValueTypeOptions Options;


        public StorageValueType(string extension, StorageValueTypeOptions options)
            : this(extension, "application/octet-stream", options)
        {
        }

        public StorageValueType(string extension, string contentType, StorageValueTypeOptions options)
        {
            // Lowercases the extension and strips leading and trailing periods, so .ArcEml becomes
            // arceml. A null extension throws here, which is also what FromXml hits when the
            // extension attribute is missing.
            Extension = extension.ToLower().Trim('.');
            Options = options;
            ContentType = contentType;
        }

        public override bool Equals(object obj)
        {
            var oty = obj as StorageValueType?;
            // ContentType is ignored, so types that differ only in content type are equal; this
            // matches GetHashCode, which hashes the extension alone.
            return oty != null && oty.Value.Extension == Extension && oty.Value.Options == Options;
        }

        public override int GetHashCode()
        {
            return Extension.GetHashCode();
        }

        public override string ToString()
        {
            return Extension;
        }

        // "storageType" node
        public static StorageValueType? FromXml(XElement el)
        {
            if (el == null)
                return null;

            var extension = (string)el.Attribute("extension");
            var contentType = (string)el.Attribute("contentType") ?? "application/octet-stream";
            var optionsType = typeof(StorageValueTypeOptions);
            var options = (string)el.Attribute("options") ?? StorageValueTypeOptions.None.ToString();
            // Enum.Parse ignores case and accepts comma-separated flag names or a number, so the
            // options text written by ToXml reads back.
            return new StorageValueType(extension, contentType, (StorageValueTypeOptions)Enum.Parse(optionsType, options, true));
        }

        public XElement ToXml()
        {
            return new XElement("storageType",
                new XAttribute("extension", Extension),
                new XAttribute("contentType", ContentType),
                new XAttribute("options", Options.ToString()));
        }
    }
}
