namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.DialogListeners
{
    using System.Threading;
    using System.Threading.Tasks;

    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Messages.Dlp;

    using MediatR;

    /// <summary>
    /// The base receiver for dialog responses that continue the DLP process.
    /// </summary>
    /// <typeparam name="T">
    /// The dialog response type.
    /// </typeparam>
    internal abstract class DlpProcessReceiver<T> : INotificationHandler<T>
        where T : DialogResponse, INotification
    {
        /// <summary>
        /// The mediator.
        /// </summary>
        protected readonly IMediator Mediator;

        /// <summary>
        /// The handler container.
        /// </summary>
        protected readonly IHandlerContainer HandlerContainer;

        /// <summary>
        /// Initializes a new instance of the <see cref="DlpProcessReceiver{T}"/> class.
        /// </summary>
        /// <param name="mediator">
        /// The mediator.
        /// </param>
        /// <param name="handlerContainer">
        /// The handler container.
        /// </param>
        protected DlpProcessReceiver(IMediator mediator, IHandlerContainer handlerContainer)
        {
            Mediator = mediator;
            HandlerContainer = handlerContainer;
        }

        /// <summary>
        /// Gets the response being processed.
        /// </summary>
        protected T Response { get; private set; }

        /// <summary>
        /// Applies the response to the DLP start message.
        /// </summary>
        /// <param name="dlpStartMessage">
        /// The <see cref="DlpStartMessage"/>.
        /// </param>
        public abstract void ProcessResult(DlpStartMessage dlpStartMessage);

        /// <summary>
        /// Handles the passed response.
        /// </summary>
        /// <param name="response">
        /// The response.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellationToken.
        /// </param>
        /// <returns>
        /// The notification response.
        /// </returns>
        public Task Handle(T response, CancellationToken cancellationToken)
        {
            // The start message is taken from the container and changed in place. The stored input
            // itself is mutated, not a copy.
            var dlpStartMessage = HandlerContainer.Container[response.CorrelationId].Input;

            // Response is instance state read by ProcessResult. If one handler instance gets
            // overlapping notifications, one response can overwrite the other before it is
            // processed.
            Response = response;
            // Must run before the send, because the send re-dispatches the same message that
            // ProcessResult has just changed.
            ProcessResult(dlpStartMessage);

            // Not awaited; the DLP check resumes asynchronously, and errors from it do not reach
            // the caller.
            Mediator.Send(dlpStartMessage, cancellationToken);

            return Task.FromResult(true);
        }
    }
}
