/*
 * Builds the question dialog request for multi-line questions; DlpQuestionMessageFactory chooses
 * it when the resolver returns QuestionType.MultiLine. Unlike the default factory, the request
 * tag's raw Question string becomes the dialog message and its Title becomes the dialog title. The
 * separate question field is left empty, and only the read-only flag is still derived from the
 * question through the question builder. The default answer, hint and validation pattern are
 * copied from the request tag, and matches whose category starts with "#" are dropped.
 */
using System;
using System.Linq;
using Obrabex.ControlLibraries.DynamicTextControl.Contract;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Builders;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Dialogs;
using Obrabex.Sdx.Office.Outlook.RiskBasedProtection;
using RequestTag = Obrabex.ControlLibraries.UserDialogs.Mediator.Models.RequestTag;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Factories
{
    internal class MultiLineDlpQuestionMessageFactory : IMultiLineDlpQuestionMessageFactory
    {
        private readonly IObrabexFileReader _obrabexFileReader;
        private readonly IQuestionBuilder _questionBuilder;

        public MultiLineDlpQuestionMessageFactory(IObrabexFileReader obrabexFileReader,
                                                  IQuestionBuilder questionBuilder)
        {
            _obrabexFileReader = obrabexFileReader;
            _questionBuilder = questionBuilder;
        }

        /// <summary>
        /// activeDemInfo.RequestTag must be non-null, because every dialog field reads it directly.
        /// </summary>
        public DlpQuestionMessage Create(ActiveDEMInfo activeDemInfo, Guid correlationId)
        {
            // Same "#" category exclusion as the other dialogs; the filter runs only when the
            // sequence is enumerated.
            var dsicDisclosableMatches = activeDemInfo
                                         .CapturedMatches
                                         .ToDlpMatches(activeDemInfo)
                                         .Where(e => !e.Category.StartsWith("#"));

            // The question text already appears as the dialog message, so the question field gets
            // string.Empty, while IsQuestionReadOnly still sees the original question.
            // RequestTag.Title is passed with no fallback, unlike the single-line factory, which
            // substitutes RequestTagDialogHeaderTitle when the title is null.
            var msg = DlpQuestionMessageBuilder.Create().WithCommonBuilder(
                                                                           DialogCommonMessageBuilder.Create()
                                                                               .WithMessage(activeDemInfo.RequestTag
                                                                                       .Question).WithTitle(activeDemInfo
                                                                                   .RequestTag.Title)
                                                                               .WithOkButton(_obrabexFileReader[
                                                                                        "WpfRequestAccessButton"])
                                                                               .WithCancelButton(_obrabexFileReader[
                                                                                        "WpfCancel"])
                                                                               .WithCorrelationId(correlationId)
                                                                               .WithTags(activeDemInfo.Tags)
                                                                               .WithRequestTag(new RequestTag
                                                                               {
                                                                                   TagName = activeDemInfo.RequestTag
                                                                                       .TagName,
                                                                                   Title = activeDemInfo.RequestTag
                                                                                       .Title
                                                                               })
                                                                               .WithMatches(dsicDisclosableMatches))
                                       .WithQuestion(string.Empty,
                                                     _questionBuilder.IsQuestionReadOnly(activeDemInfo.RequestTag
                                                         .Question))
                                       .WithAnswer(activeDemInfo.RequestTag.DefaultAnswer)
                                       .WithHint(activeDemInfo.RequestTag.Hint)
                                       .WithValidationPattern(activeDemInfo.RequestTag.ValidationPattern)
                                       .Build();
            // Returned unsent; dispatching it is left to the caller.
            return msg;
        }
    }
}
