/*
 * Gives an event's Outlook MailItem parent and the item it concerns.
 */
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Events
{
    internal interface IWrapperEvent
    {
        MailItem Parent { get; }
        object Item { get; }
    }
}
