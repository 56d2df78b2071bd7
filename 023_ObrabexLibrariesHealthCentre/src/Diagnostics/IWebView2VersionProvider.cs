/*
 * Contract returning an optional WebView2 version, None when no version is available.
 */
using System;
using Obrabex.Libraries.Core.Functional;

namespace Obrabex.Libraries.HealthCentre.Diagnostics;

public interface IWebView2VersionProvider
{
    Maybe<Version> GetWebView2Version();
}
