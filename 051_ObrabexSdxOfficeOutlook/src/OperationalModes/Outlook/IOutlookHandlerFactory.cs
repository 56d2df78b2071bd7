/*
 * Builds a handler for an Outlook object, given the close action to attach.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.OperationalModes.Outlook
{
    internal interface IOutlookHandlerFactory
    {
        IOutlookHandler Create(object outlookObject, Action<IOutlookHandler> closeAction);
    }
}
