/*
 * Decides which HTML tags, and which attributes per tag, are allowed.
 */
namespace Obrabex.Libraries.Packages.HtmlSanitizer
{
    public interface IWhiteList
    {
        bool IsValidAttribute(string tag, string attribute);
        bool IsValidTag(string tag);
    }
}
