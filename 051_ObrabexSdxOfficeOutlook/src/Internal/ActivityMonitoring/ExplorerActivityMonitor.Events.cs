using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Internal.ActivityMonitoring
{
    internal sealed partial class ExplorerActivityMonitor
    {
        protected override void RegisterEventHandlers()
        {
            var events = (ExplorerEvents_10_Event)Item;
            events.Activate += explorer_Activate;
            events.Deactivate += explorer_Deactivate;
            events.Close += explorer_Close;
        }

        protected override void DeregisterEventHandlers()
        {
            var events = (ExplorerEvents_10_Event)Item;
            events.Activate -= explorer_Activate;
            events.Deactivate -= explorer_Deactivate;
            events.Close -= explorer_Close;
        }
    }
}
