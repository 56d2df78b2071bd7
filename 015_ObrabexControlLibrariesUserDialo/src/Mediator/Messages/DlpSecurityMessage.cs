/*
 * A bool request that adds a drop-down and a matches flag, with creation limited to this assembly.
 */
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using MediatR;
using System.Linq;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class DlpSecurityMessage : DialogMessage, IRequest<bool>
    {
        internal DlpSecurityMessage() { }

        /// <summary>
        /// Set by hand and not derived from DropDownItems. DropDownItems itself is get-only, so its
        /// instance is fixed but its contents can change.
        /// </summary>
        public bool ShowDropDown { get; set; }
        public DropDownItems DropDownItems { get; } = new DropDownItems();
        public bool ShowMatches => Matches.Any();
    }
}
