/*
 * Finds the wrapper for the mail item that an Add-in Express form belongs to. An inspector's
 * current item is tried first. If the form has no inspector, or its item yields no resource, the
 * explorer's active inline response is tried. Null is returned when neither gives an item.
 */
using Obrabex.Sdx.Office.Outlook.Internal;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Obrabex.libraries.OutlookDeveloperFramework.Com;
using Microsoft.Office.Interop.Outlook;
using AddinExpress.OL;

namespace Obrabex.Sdx.Office.Outlook.Views
{
    internal static class RegionsExtensions
    {
        public static ISdxWrapper GetWrapperForItem(this ADXOlForm form)
        {
            if (form.InspectorObj != null)
            {
                var inspector = form.InspectorObj as Inspector;
                // The using block disposes the COM cleanup wrapper once the lookup is done.
                using (var item = ComCleanupExtensions.WithComCleanup<object>(inspector.CurrentItem))
                {
                    if (item?.Resource != null)
                    {
                        return Globals.SwitchAddin.OperationalMode.GetWrapperForItem(item.Resource);
                    }
                }
            }
            if (form.ExplorerObj != null)
            {
                var explorer = form.ExplorerObj as Explorer;

                // ActiveInlineResponse is read only when OutlookFeatures.SupportsInlineRepsonse
                // returns true and the cast to Explorer succeeded.
                if (OutlookFeatures.SupportsInlineRepsonse() && explorer != null && explorer.ActiveInlineResponse != null)
                {
                    return Globals.SwitchAddin.OperationalMode.GetWrapperForItem(explorer.ActiveInlineResponse);
                }
            }

            return null;
        }
    }
}
