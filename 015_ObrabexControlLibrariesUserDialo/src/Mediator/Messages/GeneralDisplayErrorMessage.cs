/*
 * A bool request that adds a version string and an Exception, both non-null by default, and has a
 * public constructor.
 */
using MediatR;
using System;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class GeneralDisplayErrorMessage : DialogMessage, IRequest<bool>
    {
        public string Version { get; set; } = "";
        public Exception Exception { get; set; } = new Exception();
    }
}
