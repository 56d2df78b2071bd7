/*
 * Wraps a DraftSwitchMessge that callers can both read and replace through one property.
 */
using Obrabex.Sdx.Office.Outlook.SecureMail.Headers;
using Obrabex.Sdx.Office.Outlook.SecureMail;

namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    internal interface IDraftSwitchMessageAbstraction
    {
        DraftSwitchMessge UnderlyingDraftSwitchMessage { get; set; }
    }
}
