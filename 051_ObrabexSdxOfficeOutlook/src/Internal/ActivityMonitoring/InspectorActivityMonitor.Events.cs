using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Internal.ActivityMonitoring
{
    internal sealed partial class InspectorActivityMonitor
    {
        protected override void RegisterEventHandlers()
        {
            var events = (InspectorEvents_10_Event)Item;
            events.Activate += inspector_Activate;
            events.Deactivate += inspector_Deactivate;
            events.Close += inspector_Close;
        }

        protected override void DeregisterEventHandlers()
        {
            var events = (InspectorEvents_10_Event)Item;
            events.Activate -= inspector_Activate;
            events.Deactivate -= inspector_Deactivate;
            events.Close -= inspector_Close;
        }
    }
}
