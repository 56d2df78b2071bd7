/*
 * Names which recipient field of an inspector has focus; Unknown is zero, so it is the default
 * value.
 */
namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal enum InspectorFocusedControl
    {
        Unknown,
        To,
        Cc,
        Bcc
    }
}
