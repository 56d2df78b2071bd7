/*
 * Data-less MvvmLight message that LftMailItemSide sends after it is shown or hidden.
 */
using GalaSoft.MvvmLight.Messaging;

namespace Obrabex.Sdx.Office.Outlook.Messages
{
    internal sealed class RibbonInvalidateMessage : MessageBase
    {
        public RibbonInvalidateMessage()
        { }
    }
}
