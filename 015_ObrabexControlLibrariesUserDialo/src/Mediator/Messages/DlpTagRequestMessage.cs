/*
 * A bool request for tag dialogs that adds drop-down data and a matches flag, with an internal
 * constructor.
 */
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using MediatR;
using System.Linq;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class DlpTagRequestMessage : DialogMessage, IRequest<bool>
    {
        internal DlpTagRequestMessage() { }

        /// <summary>
        /// Set independently of DropDownItems. ShowMatches, by contrast, is computed from whether
        /// Matches has any element.
        /// </summary>
        public bool ShowDropDown { get; set; }

        public DropDownItems DropDownItems { get; } = new DropDownItems();
        public bool ShowMatches => Matches.Any();
    }
}
