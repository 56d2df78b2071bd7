/*
 * Six view modes, where Unknown is 0, so an unset Mode reads Unknown.
 */
namespace Obrabex.Sdx.Office.Outlook.Views
{
    public enum Mode
    {
        Unknown,

        Reply,

        ReplyAll,

        Forward,

        Open,

        Download
    }
}
