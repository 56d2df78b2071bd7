/*
 * Supplies the WebView2 version, as a Maybe, to health diagnostics by delegating to
 * Internal.Utilities.GetWebView2Version.
 */
using Obrabex.Libraries.Core.Functional;
using Obrabex.Libraries.HealthCentre.Diagnostics;
using System;

namespace Obrabex.Sdx.Office.Outlook.Diagnostics
{
    internal sealed class WebView2VersionProvider : IWebView2VersionProvider
    {
        public Maybe<Version> GetWebView2Version()
        {
            return Internal.Utilities.GetWebView2Version();
        }
    }
}
