/*
 * Lets other code ask the add-in to refresh its ribbon.
 */
namespace Obrabex.Sdx.Office.Outlook
{
    public interface ISwitchAddin
    {
        void RefreshSwitchRibbon();
    }
}
