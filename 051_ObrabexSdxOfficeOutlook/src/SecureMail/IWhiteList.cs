/*
 * Checks whether a tag, or an attribute on a tag, is allowed.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    public interface IWhiteList
    {
        bool IsValidAttribute(string tag, string attribute);
        bool IsValidTag(string tag);
    }
}
