/*
 * Exposes the wrapped DecryptedSwitchMessage read-only, so callers can depend on an interface
 * instead of the concrete type.
 */
using Obrabex.Sdx.Office.Outlook.SecureMail.Headers;
using Obrabex.Sdx.Office.Outlook.SecureMail;

namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    internal interface IDecryptedSwitchMessageAbstraction
    {
        DecryptedSwitchMessage UnderlyingDecryptedSwitchMessage { get; }
    }
}
