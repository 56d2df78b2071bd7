/*
 * A notification response to a MessageRestrictionsMessage that takes its correlation id from the
 * source message.
 */
using System;
using MediatR;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class MessageRestrictionsResponse : DialogResponse
        , INotification
    {
        public MessageRestrictionsMessage SourceMessage { get; }
        /// <summary>
        /// These bounds are not copied from the source message by the constructor, so they start
        /// null until set on the response.
        /// </summary>
        public DateTime? NotBeforeUtc { get; set; }
        public DateTime? NotAfterUtc { get; set; }

        public MessageRestrictionsResponse(MessageRestrictionsMessage sourceMessage)
        {
            SourceMessage = sourceMessage;
            CorrelationId = SourceMessage.CorrelationId;
        }
    }
}
