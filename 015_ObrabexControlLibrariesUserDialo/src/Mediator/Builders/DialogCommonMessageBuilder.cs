/*
 * Gathers the fields that every dialog message shares (title and message text, four button
 * captions, correlation id, tags, DLP matches and a request tag) and writes them onto a
 * DialogMessage. Callers get an instance from Create and chain the With methods, each of which
 * returns the same builder. They then hand it to a type-specific builder, whose Build calls the
 * internal Build here. Each setter swaps a null argument for an empty string, an empty list or a
 * new RequestTag, so Build copies no null from them. The correlation id stays Guid.Empty unless it
 * is set.
 */
using System;
using System.Collections.Generic;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Builders
{
    public class DialogCommonMessageBuilder
    {
        private Guid _correlationId;
        /// <summary>
        /// Build hands these four Button objects to the message by reference, so the built message
        /// shares them with this builder.
        /// </summary>
        private readonly Buttons _buttons = new Buttons();
        private readonly InfoPanel _infoPanel = new InfoPanel();
        /// <summary>
        /// Build passes this collection to the message as the same instance, without copying it.
        /// </summary>
        private IEnumerable<string> _tags = new List<string>();
        private IEnumerable<DlpMatch> _capturedMatches = new List<DlpMatch>();
        private RequestTag _requestTag = new RequestTag();
        /// <summary>
        /// Private, so Create is the only way to get an instance.
        /// </summary>
        private DialogCommonMessageBuilder() { }
        
        public static DialogCommonMessageBuilder Create()
        {
            return new DialogCommonMessageBuilder();
        }

        public DialogCommonMessageBuilder WithTitle(string title)
        {
            _infoPanel.Title = title ?? "";
            return this;
        }

        public DialogCommonMessageBuilder WithMessage(string message)
        {
            _infoPanel.Message = message ?? "";
            return this;
        }

        public DialogCommonMessageBuilder WithOkButton(string buttonText)
        {
            _buttons.OkButton.Text = buttonText ?? "";
            return this;
        }

        public DialogCommonMessageBuilder WithCancelButton(string buttonText)
        {
            _buttons.CancelButton.Text = buttonText ?? "";
            return this;
        }

        public DialogCommonMessageBuilder WithConfirmButton(string buttonText)
        {
            _buttons.ConfirmButton.Text = buttonText ?? "";
            return this;
        }

        public DialogCommonMessageBuilder WithRejectButton(string buttonText)
        {
            _buttons.RejectButton.Text = buttonText ?? "";
            return this;
        }

        public DialogCommonMessageBuilder WithCorrelationId(Guid id)
        {
            _correlationId = id;
            return this;
        }

        public DialogCommonMessageBuilder WithTags(IEnumerable<string> tags)
        {
            _tags = tags ?? new List<string>();
            return this;
        }

        public DialogCommonMessageBuilder WithMatches(IEnumerable<DlpMatch> matches)
        {
            _capturedMatches = matches ?? new List<DlpMatch>();
            return this;
        }

        public DialogCommonMessageBuilder WithRequestTag(RequestTag requestTag)
        {
            _requestTag = requestTag ?? new RequestTag();
            return this;
        }

        /// <summary>
        /// Copies the state as it stands at call time, so a With call made afterwards does not
        /// reach an already built message.
        /// </summary>
        internal void Build(DialogMessage message)
        {
            message.Buttons.OkButton = _buttons.OkButton;
            // Visibility follows the caption: WithOkButton("OK") makes ShowOk true, while null or
            // "" leaves it false.
            message.Buttons.ShowOk = !string.IsNullOrEmpty(_buttons.OkButton.Text);
            message.Buttons.CancelButton = _buttons.CancelButton;
            message.Buttons.ShowCancel = !string.IsNullOrEmpty(_buttons.CancelButton.Text);
            message.Buttons.ConfirmButton = _buttons.ConfirmButton;
            message.Buttons.ShowConfirm = !string.IsNullOrEmpty(_buttons.ConfirmButton.Text);
            message.Buttons.RejectButton = _buttons.RejectButton;
            message.Buttons.ShowReject = !string.IsNullOrEmpty(_buttons.RejectButton.Text);
            message.CorrelationId = _correlationId;
            message.Tags = _tags;
            message.Matches = _capturedMatches;
            message.InfoPanel.Message = _infoPanel.Message;
            message.InfoPanel.Title = _infoPanel.Title;
            // ShowMessage depends only on Message, so a title with empty message text still gives
            // false.
            message.InfoPanel.ShowMessage = !string.IsNullOrEmpty(_infoPanel.Message);
            message.RequestTag = _requestTag;
        }
    }
}
