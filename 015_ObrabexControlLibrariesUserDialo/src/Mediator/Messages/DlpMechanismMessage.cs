/*
 * A bool request that adds a replaceable DropDownItems object. Its internal constructor limits
 * creation to this assembly, such as DlpMechanismMessageBuilder.
 */
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class DlpMechanismMessage : DialogMessage, IRequest<bool>
    {
        public DropDownItems DropDownItems { get; set; } = new DropDownItems();

        internal DlpMechanismMessage() { }
    }
}
