/*
 * A bool request that adds QuestionAnswerInfo to the shared dialog fields and can only be created
 * inside this assembly.
 */
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using MediatR;
using System.Linq;

namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Messages
{
    public sealed class DlpQuestionMessage : DialogMessage, IRequest<bool>
    {
        public QuestionAnswerInfo QuestionAnswerInfo { get; set; } = new QuestionAnswerInfo();

        internal DlpQuestionMessage() { }

        /// <summary>
        /// True once Matches holds any element; the empty default gives false.
        /// </summary>
        public bool ShowMatches => Matches.Any();
    }
}
