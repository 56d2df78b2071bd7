using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Outlook;

namespace Obrabex.Sdx.Office.Outlook.Internal.Hooks
{
    /// <summary>
    /// Keeps, per open inspector, the action that takes files dropped on it as large file transfer attachments.
    /// </summary>
    internal static class DragAndDropHook
    {
        private static readonly Dictionary<Inspector, Action<IEnumerable<string>>> Handlers = new Dictionary<Inspector, Action<IEnumerable<string>>>();

        public static void RegisterInspector(Inspector inspector, Action<IEnumerable<string>> onFilesDropped)
        {
            lock (Handlers)
                Handlers[inspector] = onFilesDropped;
        }

        public static void UnRegisterInspector(Inspector inspector)
        {
            lock (Handlers)
                Handlers.Remove(inspector);
        }
    }
}
