/*
 * Classifies a question text. Null or empty text is traced as missing and gives Default, "*" gives
 * Default without tracing, text without a CRLF pair is SingleLine, and anything else is MultiLine.
 */
using Obrabex.Common.Diagnostics;
using Obrabex.Sdx.Office.Outlook.Diagnostics;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator
{
    internal interface IQuestionTypeResolver
    {
        QuestionType Resolve(string question);
    }

    internal sealed class QuestionTypeResolver : IQuestionTypeResolver
    {
        private readonly ITraceSource<AddinEventIds> _traceSource;

        public QuestionTypeResolver(ITraceSource<AddinEventIds> traceSource)
        {
            _traceSource = traceSource;
        }

        public QuestionType Resolve(string question)
        {
            if (string.IsNullOrEmpty(question))
            {
                _traceSource.Trace(AddinEventIds.QuestionMissingFromRequestTag);
                return QuestionType.Default;
            }

            if (question.Equals("*"))
            {
                return QuestionType.Default;
            }

            // Only a carriage return followed by a line feed counts as a break, so text split by a
            // bare line feed is SingleLine.
            if (!question.Contains("\r\n"))
            {
                return QuestionType.SingleLine;
            }

            return QuestionType.MultiLine;
        }
    }
}
