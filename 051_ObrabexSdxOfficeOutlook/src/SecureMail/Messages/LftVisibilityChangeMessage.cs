using System;
using GalaSoft.MvvmLight.Messaging;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Messages
{
    internal sealed class LftVisibilityEvent
    {
        public LftVisibilityEvent(Guid identifier, bool visible)
        {
            Identifier = identifier;
            Visible = visible;
        }

        public Guid Identifier { get; }
        public bool Visible { get; }
    }

    /// <summary>Shows or hides the large file transfer pane of the compose item with the given id.</summary>
    internal sealed class LftVisibilityChangeMessage : GenericMessage<LftVisibilityEvent>
    {
        public LftVisibilityChangeMessage(LftVisibilityEvent content) : base(content)
        {
        }
    }
}
