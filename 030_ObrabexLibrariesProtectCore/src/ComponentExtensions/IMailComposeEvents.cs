/*
 * Gives an implementer outgoing mail data through a delegate it calls to obtain it.
 */
using Obrabex.Libraries.ProtectCore.TransferObjects;
using System;

namespace Obrabex.Libraries.ProtectCore.ComponentExtensions
{
    public interface IMailComposeEvents
    {
        void SendingMail(Func<IMailDataTransfer> outMailData);
    }
}
