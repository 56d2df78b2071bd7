/*
 * Disposable recipient collection, where Add takes a string and returns the added recipient.
 */
using System;

namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    internal interface IRecipientsAbstraction : IDisposable
    {
        IRecipientAbstraction Add(string recipient);
    }
}
