/*
 * Holds the sanitizer's allowed tags and the attributes allowed on each, built once from XML.
 * Create reads each tag element and maps its name to a case-insensitive set of attributes. It then
 * moves the "*" entry into a default set that applies to every tag.
 */
using System.Xml.Linq;
using Obrabex.Libraries.Packages.Properties;

namespace Obrabex.Libraries.Packages.HtmlSanitizer;

/// <summary>
/// Tags and attributes allowed through the sanitizer, read from the built-in WhiteList resource.
/// </summary>
public class WhiteList : IWhiteList
{
    private readonly Dictionary<string, HashSet<string>> _tags = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
    private HashSet<string> _defaultAttributes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    private WhiteList()
    {
    }

    public bool IsValidTag(string tag) => _tags.ContainsKey(tag);

    /// <summary>
    /// An attribute passes if it is in the default set or listed for this tag. For example, with
    /// tag "a" given a="href;title", "HREF" passes because matching ignores case.
    /// </summary>
    public bool IsValidAttribute(string tag, string attribute) =>
        _defaultAttributes.Contains(attribute) || (_tags.TryGetValue(tag, out var attributes) && attributes.Contains(attribute));

    public static IWhiteList Create() => Create(XDocument.Parse(Resources.WhiteList));

    public static IWhiteList Create(XDocument config)
    {
        var whiteList = new WhiteList();
        foreach (var element in config.Root.Elements("tag"))
        {
            var atts = (string)element.Attribute("a");
            // A repeated tag name overwrites the earlier entry instead of merging with it. A
            // missing a attribute gives an empty set, and the empty items produced by ";;" are
            // dropped.
            whiteList._tags[(string)element.Attribute("tag")] = atts == null
                ? new HashSet<string>(StringComparer.OrdinalIgnoreCase)
                : new HashSet<string>(atts.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries), StringComparer.OrdinalIgnoreCase);
        }

        // "*" is removed from the tags, so IsValidTag never accepts it as a tag name.
        if (whiteList._tags.TryGetValue("*", out var defaults))
        {
            whiteList._defaultAttributes = defaults;
            whiteList._tags.Remove("*");
        }

        return whiteList;
    }
}
