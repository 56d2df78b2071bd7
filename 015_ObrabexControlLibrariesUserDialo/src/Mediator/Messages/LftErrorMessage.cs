/*
 * A notification with the shared dialog fields plus a version string and an Exception, both
 * non-null by default.
 */
using MediatR;
using System;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class LftErrorMessage : DialogMessage, INotification
    {
        public string Version { get; set; } = "";
        public Exception Exception { get; set; } = new Exception();
    }
}
