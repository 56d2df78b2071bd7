/*
 * Builds the question dialog request for single-line questions; DlpQuestionMessageFactory uses it
 * for every resolved type other than Default and MultiLine. The request tag's Question becomes the
 * dialog message. Its Title becomes the dialog title, falling back to the
 * RequestTagDialogHeaderTitle resource when it is null. The question field itself is left empty,
 * with its read-only flag still computed from the original question. Answer, hint and validation
 * pattern come from the request tag, and matches with a "#"-prefixed category are excluded.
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
    /// <summary>
    /// Differs from the multi-line factory only in the title fallback; every other builder call is
    /// the same.
    /// </summary>
    internal sealed class SingleLineDlpQuestionMessageFactory : ISingleLineDlpQuestionMessageFactory
    {
        private readonly IObrabexFileReader _obrabexFileReader;
        private readonly IQuestionBuilder _questionBuilder;

        public SingleLineDlpQuestionMessageFactory(IObrabexFileReader obrabexFileReader, IQuestionBuilder questionBuilder)
        {
            _obrabexFileReader = obrabexFileReader;
            _questionBuilder = questionBuilder;
        }

        /// <summary>
        /// activeDemInfo.RequestTag must be non-null; it is read directly for every dialog field.
        /// </summary>
        public DlpQuestionMessage Create(ActiveDEMInfo activeDemInfo, Guid correlationId)
        {
            // Deferred filter that drops matches whose Category starts with "#".
            var dsicDisclosableMatches = activeDemInfo
                                         .CapturedMatches
                                         .ToDlpMatches(activeDemInfo)
                                         .Where(e => !e.Category.StartsWith("#"));

            // The ?? operator catches only null, so an empty Title stays empty in the header. The
            // RequestTag model always receives the raw Title. For example, a null Title gives the
            // RequestTagDialogHeaderTitle text as the dialog title but null as the model's Title.
            var msg = DlpQuestionMessageBuilder.Create().WithCommonBuilder(
                                                                           DialogCommonMessageBuilder.Create()
                                                                               .WithMessage(activeDemInfo.RequestTag
                                                                                       .Question).WithTitle(activeDemInfo
                                                                                       .RequestTag
                                                                                       .Title ?? _obrabexFileReader[
                                                                                       "RequestTagDialogHeaderTitle"])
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
