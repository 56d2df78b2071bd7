/*
 * Builds the text of a question and says whether it is read-only.
 */
namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    internal interface IQuestionBuilder
    {
        string BuildQuestion(string question);
        bool IsQuestionReadOnly(string question);
    }
}
