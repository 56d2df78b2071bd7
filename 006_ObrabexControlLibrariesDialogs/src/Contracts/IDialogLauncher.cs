/*
 * Lets callers open the sent-packages dialog without knowing how it is built.
 */
namespace Obrabex.ControlLibraries.Dialogs.Contracts
{
    public interface IDialogLauncher
    {
        void ShowSentPackagesDialog();
    }
}
