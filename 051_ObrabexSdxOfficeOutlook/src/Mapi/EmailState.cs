/*
 * Email state codes stored as MAPI text; 0 matches neither.
 */
namespace Obrabex.Sdx.Office.Outlook.Mapi
{
    internal static class EmailState
    {
        public static int IsReplyPressed => 1;

        public static int IsForwardPressed => 2;
    }
}
