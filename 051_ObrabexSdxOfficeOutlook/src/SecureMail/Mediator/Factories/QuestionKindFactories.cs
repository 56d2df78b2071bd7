namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Factories
{
    /// <summary>Builds the question message for a prompt with no text of its own (QuestionType.Default).</summary>
    internal interface ICommonDlpQuestionMessageFactory : IDlpQuestionMessageFactory
    {
    }

    internal interface ISingleLineDlpQuestionMessageFactory : IDlpQuestionMessageFactory
    {
    }

    internal interface IMultiLineDlpQuestionMessageFactory : IDlpQuestionMessageFactory
    {
    }
}
