/*
 * Builds the question dialog request used when the question type resolves to Default. The dialog
 * title, note and button captions all come from localized resources. The displayed question is
 * produced by the question builder from the request tag's question, together with its read-only
 * flag. The default answer, hint and validation pattern are copied from the request tag, and
 * matches whose category starts with "#" are left out.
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
    /// Builds the default question message used by <see cref="DlpQuestionMessageFactory"/>.
    /// </summary>
    internal sealed class CommonDlpQuestionMessageFactory : ICommonDlpQuestionMessageFactory
    {
        private readonly IObrabexFileReader _obrabexFileReader;
        private readonly IQuestionBuilder _questionBuilder;
        
        public CommonDlpQuestionMessageFactory(
            IObrabexFileReader obrabexFileReader, IQuestionBuilder questionBuilder)
        {
            _obrabexFileReader = obrabexFileReader;
            _questionBuilder = questionBuilder;
        }
        
        /// <summary>
        /// activeDemInfo and its RequestTag must be non-null, since both are dereferenced without
        /// checks.
        /// </summary>
        public DlpQuestionMessage Create(ActiveDEMInfo activeDemInfo, Guid correlationId)
        {
            // The "#" category exclusion is deferred until the sequence is enumerated.
            var dsicDisclosableMatches = activeDemInfo
                .CapturedMatches
                .ToDlpMatches(activeDemInfo)
                .Where(e => !e.Category.StartsWith("#"));

            // Only TagName and Title are copied into the dialog's RequestTag model. The question
            // details travel separately through WithQuestion, WithAnswer, WithHint and
            // WithValidationPattern.
            var msg = DlpQuestionMessageBuilder.Create().WithCommonBuilder(
                    DialogCommonMessageBuilder.Create()
                        .WithMessage(_obrabexFileReader["RequestTagPageLabelNote"])
                        .WithTitle(_obrabexFileReader["RequestTagDialogHeaderTitle"])
                        .WithOkButton(_obrabexFileReader["WpfRequestAccessButton"])
                        .WithCancelButton(_obrabexFileReader["WpfCancel"])
                        .WithCorrelationId(correlationId)
                        .WithTags(activeDemInfo.Tags)
                        .WithRequestTag(new RequestTag
                        {
                            TagName = activeDemInfo.RequestTag.TagName,
                            Title = activeDemInfo.RequestTag.Title
                        })
                        .WithMatches(dsicDisclosableMatches))
                .WithQuestion(
                    _questionBuilder.BuildQuestion(activeDemInfo.RequestTag.Question),
                    _questionBuilder.IsQuestionReadOnly(activeDemInfo.RequestTag.Question))
                .WithAnswer(activeDemInfo.RequestTag.DefaultAnswer)
                .WithHint(activeDemInfo.RequestTag.Hint)
                .WithValidationPattern(activeDemInfo.RequestTag.ValidationPattern)
                .Build();
            // The message is returned unsent; dispatching it is left to the caller.
            return msg;
        }
    }
}
