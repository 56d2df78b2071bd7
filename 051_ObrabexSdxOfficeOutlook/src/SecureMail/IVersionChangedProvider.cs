
/*
 * Reports whether the version has changed.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    internal interface IVersionChangedProvider
    {
        bool HasVersionChanged();
    }
}
