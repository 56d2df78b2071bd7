/*
 * Receives an array of tags to resolve.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    interface IPersistentTagsCallback
    {
        void Resolve(string[] tags);
    }
}
