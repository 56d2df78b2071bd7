/*
 * A bool request that adds a flag for showing a suppress checkbox; the constructor is internal.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class RbpConnectionWarningMessage : DialogMessage, IRequest<bool>
    {
        internal RbpConnectionWarningMessage() { }

        public bool ShowSuppressCheckbox { get; set; }
    }
}
