/*
 * Result state of an opinion tags request: complete, failure or timeout.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    internal enum OpinionTagsResultState
    {
        Complete,

        Fail,

        TimeOut
    }
}
