/*
 * A bool request that adds a list of Confirm items, empty by default. Only this assembly can
 * construct it.
 */
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using MediatR;
using System.Collections.Generic;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class SendValidationMessage : DialogMessage
        , IRequest<bool>
    {
        public IEnumerable<Confirm> ConfirmationItems { get; set; } = new List<Confirm>();

        internal SendValidationMessage() { }
    }
}
