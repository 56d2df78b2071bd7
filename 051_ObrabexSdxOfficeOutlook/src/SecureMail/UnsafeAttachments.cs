using System;
using System.IO;
using System.Linq;
using Obrabex.Sdx.Office.Outlook.Internal;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    /// <summary>
    /// Extensions in this list block an attachment from being sent.
    /// </summary>
    internal static class UnsafeAttachments
    {
        private const string SendingUnsafeAttachments =
            ".asp;.bas;.bat;.chm;.cmd;.com;.exe;.hlp;.hta;.inf;.isp;.js;.jse;.lnk;.msi;.mst;.pcd;.pif;.reg;.scr;.url;.vbe;.vbs;.ws;.wsh;";

        public static bool IsSafeForSending(string filename)
        {
            return !HasExtension(filename, SendingUnsafeAttachments.Split(new [] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToArray());
        }

        private static bool HasExtension(string filename, params string[] extensions)
        {
            try
            {
                var extension = Path.GetExtension(filename);
                // The check ignores case and matches the end of the extension.
                // Names without an extension, or that make Path throw, count as safe.
                return extension.IsNullOrEmpty() == false && extensions.Any(item => extension.EndsWith(item, StringComparison.OrdinalIgnoreCase));
            }
            catch
            {
                return false;
            }
        }
    }
}
