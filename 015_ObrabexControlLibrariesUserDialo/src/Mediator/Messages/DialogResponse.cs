/*
 * Abstract base for responses, holding only a correlation id that defaults to Guid.Empty.
 */
using System;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public abstract class DialogResponse
    {
        public Guid CorrelationId { get; set; } = Guid.Empty;
    }
}
