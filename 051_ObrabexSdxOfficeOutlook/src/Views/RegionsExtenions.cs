/*
 * Finds the add-in wrapper for the item an Outlook form region shows. It tries the inspector's
 * current item first. In an explorer, it then tries the active inline response, but only where
 * inline responses are supported. Otherwise it returns null.
 */
using AddinExpress.OL;
using Microsoft.Office.Interop.Outlook;
using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Explorer = Microsoft.Office.Interop.Outlook.Explorer;
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;


namespace Obrabex.Sdx.Office.Outlook.Views
{
    using Outlook = Microsoft.Office.Interop.Outlook;

    internal static class RegionsExtenions
    {
        public static ISdxItemWrapper GetWrapperForItem(this ADXOlForm form)
        {
            if (form.InspectorObj != null)
            {
                // The current item is held in a WithComCleanup using block, which stays open until
                // the wrapper has been looked up.
                using (var item = ((object)(form.InspectorObj as Inspector).CurrentItem).WithComCleanup())
                {
                    if (item != null && item.Resource != null)
                    {
                        return Globals.SwitchAddin.OperationalMode.GetWrapperForItem(item.Resource).As<ISdxItemWrapper>();
                    }
                }
            }

            if (form.ExplorerObj != null)
            {
                var explorer = form.ExplorerObj as Explorer;

                // The feature check comes first, so ActiveInlineResponse is read only where inline
                // response support is reported.
                if (OutlookFeatures.SupportsInlineRepsonse() && explorer != null && explorer.ActiveInlineResponse != null)
                {
                    // The inline response is passed straight through, without the using wrapper
                    // used for inspector items.
                    return Globals.SwitchAddin.OperationalMode.GetWrapperForItem(explorer.ActiveInlineResponse).As<ISdxItemWrapper>();
                }
            }

            return null;
        }
    }
}
