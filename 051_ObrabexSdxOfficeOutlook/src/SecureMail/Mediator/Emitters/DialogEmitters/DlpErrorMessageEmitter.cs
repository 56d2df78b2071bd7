/*
 * Turns an ActiveDEMInfo into a DLP error dialog request and sends it through MediatR. The message
 * text is split at its first line break into a title and a body. A zero-width space that starts
 * the title line is carried over to the start of the body. When there is no usable split, a
 * localized default title is used and the whole text becomes the body. Captured matches, tags and
 * the add-in version go into the same request, correlated by the given identifier.
 */
using System;
using System.Linq;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Builders;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Dialogs;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection;
using MediatR;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Emitters.DialogEmitters
{
    internal sealed class DlpErrorMessageEmitter : IEmitter
    {
        /// <summary>
        /// Marker checked at the start of the title line; string.Trim does not treat it as white
        /// space, so it has to be stripped explicitly.
        /// </summary>
        private const char ZERO_WIDTH_SPACE = '\u200B';
        private readonly IObrabexFileReader _obrabexFileReader;

        private readonly IMediator _mediator;

        public DlpErrorMessageEmitter(IMediator mediator, IObrabexFileReader obrabexFileReader)
        {
            _mediator = mediator;
            _obrabexFileReader = obrabexFileReader;
        }

        /// <inheritdoc />
        public void Emit(ActiveDEMInfo activeDemInfo, Guid correlationId)
        {
            // Deferred LINQ query: matches whose Category starts with "#" are left out when the
            // builder enumerates the sequence.
            var matches = activeDemInfo
                          .CapturedMatches
                          .ToDlpMatches(activeDemInfo)
                          .Where(e => !e.Category.StartsWith("#"));

            // A count of 2 splits only at the first newline, so "A\r\nB\r\nC" on Windows gives
            // ["A", "B\r\nC"]. Text with no newline gives one part and falls through to the
            // default title.
            var parts = activeDemInfo?.MessageText?.Split(new[] { Environment.NewLine }, 2,
                                                          StringSplitOptions.None);
            // A title line followed only by white space is handled as if there were no split, so
            // the trimmed whole text becomes the body instead.
            if (parts is not null && parts.Length == 2 && string.IsNullOrWhiteSpace(parts[1]))
                parts = null;

            string title = null;
            string message = null;

            if (parts is not null && parts.Length == 2)
            {
                if (parts[0].StartsWith($"{ZERO_WIDTH_SPACE}"))
                {
                    title = new string(parts[0].SkipWhile(c => c == ZERO_WIDTH_SPACE).ToArray()).Trim();
                    message = $"{ZERO_WIDTH_SPACE}{parts[1].Trim()}";
                }
                else
                {
                    title = parts[0].Trim();
                    message = parts[1].Trim();
                }
            }
            else
            {
                title = _obrabexFileReader["UnableToSendMessageTitle"];
                // A null MessageText falls back to the resource text keyed NoDemsFoundForMessage.
                message = activeDemInfo?.MessageText?.Trim() ?? _obrabexFileReader["NoDemsFoundForMessage"];
            }

            var msg = DlpErrorMessageBuilder.Create().WithCommonBuilder(
                                                                        DialogCommonMessageBuilder.Create()
                                                                            .WithCorrelationId(
                                                                                 correlationId)
                                                                            .WithTitle(
                                                                                 title)
                                                                            .WithMessage(
                                                                                 message)
                                                                            .WithOkButton(
                                                                                 _obrabexFileReader["WpfOK"])
                                                                            .WithTags(
                                                                                 activeDemInfo.Tags)
                                                                            .WithMatches(
                                                                                 matches))
                                            .WithVersion(Internal.Utilities.GetAddinVersion().ToDateString()).Build();
            _mediator.Send(msg);
        }
    }
}
