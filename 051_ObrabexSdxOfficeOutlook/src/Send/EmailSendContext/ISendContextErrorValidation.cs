/*
 * ValidateSize returns an Optional Option in which both the value and the alternative are bool.
 */
using Optional;
using Optional.Unsafe;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.Office.Outlook.Send.EmailSendContext
{
    internal interface ISendContextErrorValidation
    {
        Option<bool, bool> ValidateSize();
    }
}
