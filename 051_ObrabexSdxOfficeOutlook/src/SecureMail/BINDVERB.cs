/*
 * Bind verbs numbered from zero in order: GET, POST, PUT, then custom.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    public enum BINDVERB : uint
    {
        BINDVERB_GET,
        BINDVERB_POST,
        BINDVERB_PUT,
        BINDVERB_CUSTOM
    }
}
