/*
 * Tells whether a request tag matches any logging tag.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    internal interface ITagComparator
    {
        bool AnyRequestTagMatchLoggingTags(string requestTag);
    }
}
