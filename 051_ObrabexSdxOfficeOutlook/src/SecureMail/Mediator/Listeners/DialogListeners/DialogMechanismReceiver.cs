namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners.DialogListeners
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
    using Obrabex.Sdx.Office.Outlook.DataContracts;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.ProviderEmitters;

    using MediatR;

    /// <summary>
    /// The dialog mechanism receiver.
    /// </summary>
    internal sealed class DialogMechanismReceiver : INotificationHandler<MechanismResponse>
    {
        /// <summary>
        /// The handler container.
        /// </summary>
        private readonly IHandlerContainer _handlerContainer;

        /// <summary>
        /// Data provider message emitter.
        /// </summary>
        private readonly IDataProviderMessageEmitter _dataProviderMessageEmitter;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogMechanismReceiver"/> class.
        /// </summary>
        /// <param name="handlerContainer">
        /// The handler container.
        /// </param>
        /// <param name="dataProviderMessageEmitter">
        /// The data provider message emitter.
        /// </param>
        public DialogMechanismReceiver(IHandlerContainer handlerContainer, IDataProviderMessageEmitter dataProviderMessageEmitter)
        {
            _handlerContainer = handlerContainer;
            _dataProviderMessageEmitter = dataProviderMessageEmitter;
        }

        /// <summary>
        /// Handles the passed notification.
        /// </summary>
        /// <param name="notification">
        /// The notification.
        /// </param>
        /// <param name="cancellationToken">
        /// The cancellationToken.
        /// </param>
        /// <returns>
        /// The notification response.
        /// </returns>
        public Task Handle(MechanismResponse notification, CancellationToken cancellationToken)
        {
            // Indexes by correlation id; a response whose id was never registered throws here
            // rather than being ignored.
            var policiesInfo = _handlerContainer.Container[notification.CorrelationId].AdditionalInformation;

            // SelectedItemId must be a key of the policies info. An unknown selection throws, and
            // no completion is emitted.
            var demInfo = new DemInfo(policiesInfo, policiesInfo.First(x => x.Mechanism.Id == notification.SelectedItemId).Mechanism);

            // Emits completion with the chosen mechanism instead of resuming the DLP start
            // message, so this response does not go back through DlpProcessReceiver.
            _dataProviderMessageEmitter.DlpCompletionEmitter().Emit(notification.CorrelationId, demInfo);

            return Task.FromResult(true);
        }
    }
}
