/*
 * Unlike most responses here, it has an internal constructor and a settable SourceMessage.
 * CorrelationId is not taken from the source and must be set directly.
 */
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class RbpConnectionWarningResponse : DialogResponse 
        , INotification
    {
        public RbpConnectionWarningMessage SourceMessage { get; set; }

        internal RbpConnectionWarningResponse() { }

        public bool ShouldSuppressRbp { get; set; }
    }
}
