/*
 * Outcome of a recipient operation: finished, cancelled, timed out or failed.
 */
namespace Obrabex.Sdx.Office.Outlook.Internal
{
    internal enum RecipientResultState
    {
        Complete,

        Cancelled,

        Timedout,

        Failed
    }
}
