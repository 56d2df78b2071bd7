/*
 * Builds the tray's IPC channel name from the current Windows session id, e.g. sdxtray_session2.
 */
using System.Diagnostics;

namespace Obrabex.Sdx.Common
{
    public static class IpcHelper
    {
        public static string GetSystemTrayIpcChannelName()
        {
            var sessionId = Process.GetCurrentProcess().SessionId;

            return string.Format("sdxtray_session{0}", sessionId);
        }
    }
}
