/*
 * Implements the mail compose events with a SendingMail that ignores its data provider and does
 * nothing.
 */
using System;
using Obrabex.Libraries.ProtectCore.ComponentExtensions;
using Obrabex.Libraries.ProtectCore.TransferObjects;

namespace Obrabex.Sdx.Office.Outlook.Pipeline.Context
{
    internal class EmptyMailComposeEvents : IMailComposeEvents
    {
        public void SendingMail(Func<IMailDataTransfer> outMailData)
        {
            // no operation
        }
    }
}
