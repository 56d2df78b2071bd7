/*
 * Starts watching for version changes.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    interface IVersionChangeWatcher
    {
        void StartChangeWatcher();
    }
}
