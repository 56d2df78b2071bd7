/*
 * Holds an allow-list of HTML tags and their permitted attributes, read from XML "tag" elements.
 * The "tag" attribute names the element, and "a" lists its allowed attributes separated by
 * semicolons. An entry named "*" becomes the set of attributes allowed on every tag and is not
 * itself a valid tag. With no document given, the built-in resource is parsed. Tag names are
 * compared ignoring case, while the attribute sets built in Create compare case-sensitively.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Obrabex.Sdx.Office.Outlook.Properties;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    public class WhiteList : IWhiteList
    {
        /// <summary>
        /// Maps a tag name to its allowed attributes. A tag without an "a" attribute is valid but
        /// has an empty set.
        /// </summary>
        private Dictionary<string, HashSet<string>> _tags = new Dictionary<string, HashSet<string>>(System.StringComparer.OrdinalIgnoreCase);
        private HashSet<string> _defaultAttributes = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

        public bool IsValidTag(string tag)
        {
            //filter out tags that are not present in the dictionary
            return _tags.ContainsKey(tag);
        }


        public bool IsValidAttribute(string tag, string attribute)
        {
             HashSet<string> attributes;
            // A default attribute is accepted even for a tag that is not listed. For example, if
            // "*" allows "style", IsValidAttribute("foo", "style") is true.
            return _defaultAttributes.Contains(attribute) || (_tags.TryGetValue(tag, out attributes) && attributes.Contains(attribute));
            //return style tags that are in the default dictionary or tag attributes that are in the attribute list dictionary
        }

        /// <summary>
        /// The constructor is private, so instances come only from Create or Load.
        /// </summary>
        private WhiteList()
        {
        }

        public static IWhiteList Create(XDocument config)
        {
            if (config == null )
                {   config = XDocument.Parse(Resources.WhiteList); }
            
            var whiteList = new WhiteList();

            foreach (var element in config.Root.Elements("tag"))
            {
                var atts = (string) element.Attribute("a");
                // A repeated tag replaces the earlier entry instead of merging the attribute
                // lists.
                whiteList._tags[(string) element.Attribute("tag")] = atts == null
                    ? new HashSet<string>()
                    : new HashSet<string>(atts.Split(new[] {';'}, System.StringSplitOptions.RemoveEmptyEntries));
            }

            if (whiteList._tags.ContainsKey("*"))
            {
                // The "*" entry is moved out of the tag map so "*" does not count as a valid tag.
                // Without such an entry, no attribute is allowed by default.
                whiteList._defaultAttributes = whiteList._tags["*"];
                whiteList._tags.Remove("*");
            }
                
            return whiteList;
        }

        public static IWhiteList Load( string filename)
        {
            // Only a null document selects the built-in list. A file that cannot be loaded is not
            // replaced by it.
            return Create(XDocument.Load(filename));
        }
    }
}
