/*
 * Three question kinds, Default, SingleLine and MultiLine, with implicit values 0, 1 and 2.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail.Mediator
{
    public enum QuestionType
    {
        Default,
        SingleLine,
        MultiLine
    }
}
