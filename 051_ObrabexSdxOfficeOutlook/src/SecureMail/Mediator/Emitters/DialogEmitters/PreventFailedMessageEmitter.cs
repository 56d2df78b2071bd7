using System;
using System.Linq;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Builders;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Dialogs;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters
{
    /// <summary>
    ///     Class to deal with the prevent message, it checks the suppression state and decides if it should prompt the user
    ///     with the prevent message dialog or send a Connection Error response to bypass the prompt.
    /// </summary>
    internal sealed class PreventFailedMessageEmitter : IEmitter
    {
        private readonly IInformationControlDataBuilder _informationControlDataBuilder;
        private readonly IMediator _mediator;
        private readonly ISuppressionState _suppressionState;
        private readonly IObrabexFileReader _obrabexFileReader;
        public PreventFailedMessageEmitter(IMediator mediator, IInformationControlDataBuilder informationControlDataBuilder,
                                           ISuppressionState suppressionState, IObrabexFileReader obrabexFileReader)
        {
            _mediator = mediator;
            _informationControlDataBuilder = informationControlDataBuilder;
            _suppressionState = suppressionState;
            _obrabexFileReader = obrabexFileReader;
        }

        /// <summary>
        ///     Emits the preventFailureMessage using sendMessage to display.
        /// </summary>
        /// <param name="activeDemInfo">The definition to build the message from.</param>
        /// <param name="correlationId">The correlation identifier.</param>
        /// <seealso cref="Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters.IEmitter.Emit" />
        public void Emit(ActiveDEMInfo activeDemInfo, Guid correlationId)
        {
            // When prompts are suppressed, the request is still built but never sent; a response
            // is published instead, as if the user had already answered, so listeners waiting on
            // this correlation id are not left waiting.
            if (_suppressionState.State is SuppressionMode.NotSuppressed)
                _mediator.Send(BuildRequestMessage(activeDemInfo, correlationId));
            else
                _mediator.Publish(BuildResponseMessage(BuildRequestMessage(activeDemInfo, correlationId)));
        }

        /// <summary>
        /// Builds the connection warning shown to the user, using the title and message of the
        /// request tag and its captured matches.
        /// </summary>
        private ControlLibraries.UserDialogs.Mediator.Messages.RbpConnectionWarningMessage
            BuildRequestMessage(ActiveDEMInfo activeDemInfo, Guid correlationId)
        {
            // Title and message come from the request tag, so a null RequestTag would fail here
            // before any dialog is built.
            var controlData = _informationControlDataBuilder.FromTagRequest(activeDemInfo.RequestTag);
            // Matches whose category starts with "#" are left out of the dialog; every emitter and
            // factory here applies the same filter.
            var matches = activeDemInfo
                          .CapturedMatches
                          .ToDlpMatches(activeDemInfo)
                          .Where(e => !e.Category.StartsWith("#"));

            // The OK text depends on the tag options, and the Cancel text always comes from the
            // "WpfCancel" resource.
            return RbpConnectionWarningMessageBuilder.Create().WithCommonBuilder(
                DialogCommonMessageBuilder.Create()
                                          .WithTitle(controlData.Title)
                                          .WithMessage(controlData.Message)
                                          .WithCorrelationId(correlationId)
                                          .WithOkButton(CreateOkButton(activeDemInfo.RequestTag))
                                          .WithCancelButton(_obrabexFileReader["WpfCancel"])
                                          .WithTags(activeDemInfo.Tags)
                                          .WithMatches(matches)).Build();
        }

        /// <summary>
        /// The response carries the correlation id of the request it answers, and sets
        /// RbpSuppression to true so handlers can tell it came from suppression and not from the
        /// user.
        /// </summary>
        private ControlLibraries.UserDialogs.Mediator.Messages.RbpConnectionWarningResponse BuildResponseMessage(
            ControlLibraries.UserDialogs.Mediator.Messages.RbpConnectionWarningMessage sourceMessage)
        {
            return RbpConnectionWarningResponseBuilder.Create()
                                                       .WithCommonBuilder(DialogCommonResponseBuilder.Create()
                                                                              .WithCorrelationId(
                                                                                   sourceMessage
                                                                                      .CorrelationId))
                                                       .WithRbpSuppression(true)
                                                       .WithSourceMessage(sourceMessage).Build();
        }

        /// <summary>
        ///     If the request tag details have 1 option only, then use its title rather than the default "Continue"
        /// </summary>
        /// <param name="requestTagDetails">The request tag details passed by the file transfer task manager.</param>
        /// <returns>The button text to display.</returns>
        private string CreateOkButton(RequestTagDetails requestTagDetails)
        {
            // Falls back to the "WpfOK" resource. A null Options array and one with zero or
            // several entries all keep this default.
            var message = _obrabexFileReader["WpfOK"];
            // The null-conditional makes a null Options compare as not equal to 1, so First() only
            // runs when exactly one option exists.
            if (requestTagDetails.Options?.Length == 1) message = requestTagDetails.Options.First().Title;
            return message;
        }
    }
}
