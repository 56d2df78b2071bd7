/*
 * Reads a configuration section whose mappings element holds mapping entries, each with ext and
 * engine attributes, stored as a basic map keyed by extension. The section, collection and element
 * types are linked through the ConfigurationProperty and ConfigurationCollection attributes and
 * the two collection overrides.
 */
using System.Configuration;

namespace Obrabex.Applications.DocumentViewer
{
    public class ViewerConfgurationSection: ConfigurationSection
    {
        [ConfigurationProperty("mappings")]
        public DocumentMappingCollection Mappings
        {
            get
            {
                return ((DocumentMappingCollection)(base["mappings"]));
            }
        }
    }

    [ConfigurationCollection(typeof(DocumentMappingElement), AddItemName =
  "mapping",
    CollectionType = ConfigurationElementCollectionType.BasicMap)]
    public class DocumentMappingCollection : ConfigurationElementCollection
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new DocumentMappingElement();
        }

        /// <summary>
        /// The ext attribute is the key, so entries are identified by extension.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            return ((DocumentMappingElement)element).Extension;
        }

    }

    public class DocumentMappingElement:ConfigurationElement
    {
        [ConfigurationProperty("ext")]
        public string Extension
        {
            get
            {
                return ((string)(base["ext"]));
            }
        }

        [ConfigurationProperty("engine")]
        public string Engine
        {
            get
            {
                return ((string)(base["engine"]));
            }
        }
    }
}
