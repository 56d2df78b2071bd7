/*
 * Runs a web single sign-on login inside a WPF control that hosts a WebView2 browser and captures
 * the SAML assertion the identity provider returns. Setting ClientSsoConfiguration triggers the
 * property callback, which calls ConfirmIdentity. ConfirmIdentity prepares the browser once,
 * builds an SsoRequest from the configuration and Username, and navigates to the provider with a
 * GET or a form POST. Each document request that carries a body is then passed to the SsoRequest.
 * The first non-null token it yields is stored in SamlAssertion, the browser is stopped and
 * TokenGranted is raised. Clean tears the browser down and deletes its cookies and profile folder.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Obrabex.ControlLibraries.Authentication.Events;
using Obrabex.Common.Diagnostics;
using Obrabex.Libraries.Core;
using Obrabex.Sdx.ClientServer.CommonData;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;

namespace Obrabex.ControlLibraries.Authentication.Controls
{
    public class WebAuthProviderLogin : Control
    {
        public static readonly DependencyProperty ClientSsoConfigurationProperty;
        public static readonly DependencyProperty ErrorMessageProperty;
        public static readonly DependencyProperty HasErrorProperty;
        public static readonly DependencyProperty SamlAssertionProperty;
        public static readonly DependencyProperty UsernameProperty;
        public static readonly RoutedEvent TokenGrantedEvent;
        private static readonly RoutedEvent ValidationFailedEvent;

        /// <summary>
        /// WebView2 user data folder under the temp path. Every instance uses the same folder, and
        /// Clean deletes it recursively.
        /// </summary>
        private string WebViewPath { get; } = Path.Combine(Path.GetTempPath(), "switch", "webview");

        /// <summary>
        /// Created by ConfirmIdentity before any navigation, so the request handler can ask it to
        /// extract a token. It stays null until then.
        /// </summary>
        private SsoRequest _sso;

        static WebAuthProviderLogin()
        {
            // Only this property has a change callback, so assigning a configuration starts a
            // login. Clearing it to null does nothing, because ConfirmIdentity ignores null.
            ClientSsoConfigurationProperty = DependencyProperty.Register(nameof(ClientSsoConfiguration), typeof(ClientSsoConfiguration), typeof(WebAuthProviderLogin), new PropertyMetadata(null, PropertyChangedCallback));
            ErrorMessageProperty = DependencyProperty.Register(nameof(ErrorMessage), typeof(string), typeof(WebAuthProviderLogin), new PropertyMetadata(null));
            HasErrorProperty = DependencyProperty.Register(nameof(HasError), typeof(bool), typeof(WebAuthProviderLogin), new PropertyMetadata(false));
            SamlAssertionProperty = DependencyProperty.Register(nameof(SamlAssertion), typeof(byte[]), typeof(WebAuthProviderLogin), new PropertyMetadata(null));
            UsernameProperty = DependencyProperty.Register(nameof(Username), typeof(string), typeof(WebAuthProviderLogin), new PropertyMetadata(null));
            // Direct routing lets only handlers attached to this control see TokenGranted.
            // ValidationFailed bubbles, so ancestor elements can also handle a failure.
            TokenGrantedEvent = EventManager.RegisterRoutedEvent("TokenGranted", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(WebAuthProviderLogin));
            ValidationFailedEvent = EventManager.RegisterRoutedEvent("ValidationFailed", RoutingStrategy.Bubble, typeof(ValidationFailedHandler), typeof(WebAuthProviderLogin));
         
            // Makes the control look up its default style, and with it the template that supplies
            // the "Browser" part, by its own type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(WebAuthProviderLogin), new FrameworkPropertyMetadata(typeof(WebAuthProviderLogin)));
        }

        public ClientSsoConfiguration ClientSsoConfiguration
        {
            get => (ClientSsoConfiguration)GetValue(ClientSsoConfigurationProperty);
            set => SetValue(ClientSsoConfigurationProperty, value);
        }

        public string ErrorMessage
        {
            get => (string)GetValue(ErrorMessageProperty);
            set => SetValue(ErrorMessageProperty, value);
        }

        public bool HasError
        {
            get => (bool)GetValue(HasErrorProperty);
            set => SetValue(HasErrorProperty, value);
        }

        public byte[] SamlAssertion
        {
            get => (byte[])GetValue(SamlAssertionProperty);
            set => SetValue(SamlAssertionProperty, value);
        }

        public string Username
        {
            get => (string)GetValue(UsernameProperty);
            set => SetValue(UsernameProperty, value);
        }

        public event RoutedEventHandler TokenGranted{
            add => AddHandler(TokenGrantedEvent, value); 
            remove => RemoveHandler(TokenGrantedEvent, value);
        }

        public event ValidationFailedHandler ValidationFailed{
            add => AddHandler(ValidationFailedEvent, value);
            remove => RemoveHandler(ValidationFailedEvent, value);
        }

        /// <summary>
        /// Raised after SamlAssertion has been set, so handlers can read the assertion from the
        /// control.
        /// </summary>
        private void RaiseTokenGrantedEvent()
        {
            var b = new RoutedEventArgs(TokenGrantedEvent);
            RaiseEvent(b);
        }

        /// <summary>
        /// Carries the failure text to listeners, because ConfirmIdentity runs asynchronously and
        /// cannot return an error to the code that set the configuration.
        /// </summary>
        private void RaiseValidationFailedEvent(string errorMessage)
        {
            RaiseEvent(new ValidationFailedEventArgs(ValidationFailedEvent, errorMessage));
        }

        public void ConfigureAuthentication() 
        {
            // Looks up a style keyed by this type under the name "WebAuthProviderLogin". If no
            // such resource is found, the current Style is left unchanged.
            var style = (Style)TryFindResource(new ComponentResourceKey(typeof(WebAuthProviderLogin), "WebAuthProviderLogin"));
            if(style != null)
            {
                Style = style;
            }
        }

        public void Clean()
        {
            // With no browser template part, there is nothing to release and the profile folder is
            // not touched.
            if(Browser != null)
            {
                Process process = null;

                // CoreWebView2 is null if the browser was never initialised, so no process is
                // captured and there is nothing to wait for.
                if (Browser.CoreWebView2 != null)
                {
                    Browser.CoreWebView2.WebResourceRequested -= CoreWebView2WebResourceRequested;
                    // The browser process id is read while CoreWebView2 is still available, before
                    // Dispose, so the process can be awaited afterwards.
                    process = Process.GetProcessById(Convert.ToInt32(Browser.CoreWebView2.BrowserProcessId));
                    Browser.CoreWebView2.CookieManager.DeleteAllCookies();
                }
                Browser.Dispose();
                Browser = null;
                // Waits at most 3000 ms for the browser process to exit before its profile folder
                // is deleted.
                process?.WaitForExit(3000);

                try
                {
                    // Failures are ignored, for example when files are still held by the exiting
                    // process. The folder may then remain.
                    Directory.Delete(WebViewPath, true);
                }
                catch (Exception)
                {
                }
            }
        }

        async public void ConfirmIdentity(ClientSsoConfiguration configuration)
        {
            // Reached with null when the configuration property is cleared. Nothing happens in
            // that case.
            if (configuration == null)
            {
                return;
            }

            // The WebView2 core must exist before the SsoRequest navigates and before request
            // events can be observed.
            await InitBrowser();

            try
            {
                // Assigned before navigation starts, because the request handler reads _sso to
                // extract the token.
                _sso = SsoRequest.Create(configuration, Username, null);
            }
            catch (Exception e)
            {
                // Listeners are told of the failure, and the error is traced rather than thrown.
                RaiseValidationFailedEvent(e.Message);
                // The original exception is wrapped as a configuration error for the trace output.
                Trace.TraceError(new ConfigurationErrorsException("Invalid client sso configuration", e).ToString());
                return;
            }

            RedirectToIdentityProvider(_sso);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Browser is static, so every instance shares it, and the most recently applied
            // template sets it.
            Browser = GetTemplateChild("Browser") as WebView2;
        }

        public static WebView2 Browser { get; set; }

        /// <summary>
        /// Initialises the WebView2 core only on the first call. Later calls find CoreWebView2
        /// already set and reuse the same environment and event subscription.
        /// </summary>
        private async Task InitBrowser()
        {
            if (Browser.CoreWebView2 == null)
            {
                // The option lets WebView2 sign in with the operating system's primary account
                // where the provider supports that.
                var options = new CoreWebView2EnvironmentOptions(null, null, null, false)
                {
                    AllowSingleSignOnUsingOSPrimaryAccount = true
                };

                // No custom browser folder is given, so the installed WebView2 runtime is used,
                // with WebViewPath as the profile folder.
                var environment = await CoreWebView2Environment.CreateAsync(null, WebViewPath, options);
                await Browser.EnsureCoreWebView2Async(environment);

                if (Browser.CoreWebView2 != null)
                {
                    // The "*" filter with Document context raises WebResourceRequested for every
                    // document request, but not for images, scripts or other sub-resources.
                    Browser.CoreWebView2.AddWebResourceRequestedFilter("*", CoreWebView2WebResourceContext.Document);
                    Browser.CoreWebView2.WebResourceRequested += CoreWebView2WebResourceRequested;
                }
            }
        }

        /// <summary>
        /// Requests with no body, such as plain GET navigations, have null Content and are never
        /// offered to ExtractToken. Only posted documents, such as a form post back from the
        /// provider, are inspected.
        /// </summary>
        private void CoreWebView2WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            var requestStream = e.Request.Content;
            if (requestStream != null)
            {
                byte[] postData;
                using (var buffer = new MemoryStream())
                {
                    // The whole body is copied into memory, so ExtractToken receives the complete
                    // posted bytes.
                    requestStream.CopyTo(buffer);
                    buffer.Position = 0;
                    postData = buffer.ToArray();
                }

                // Before ConfirmIdentity has created _sso, this yields null and no token is taken.
                var samlAssertion = _sso?.ExtractToken(e.Request.Uri, postData, e.Request.Headers);
                if (samlAssertion != null)
                {
                    SamlAssertion = samlAssertion;
                    // Stops the current navigation once the assertion is captured, then notifies
                    // listeners.
                    Browser.CoreWebView2.Stop();
                    RaiseTokenGrantedEvent();
                }
            }
        }
        /// <summary>
        /// The call is not awaited, so the login continues asynchronously after the property change
        /// returns.
        /// </summary>
        private static void PropertyChangedCallback(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            (source as WebAuthProviderLogin)?.ConfirmIdentity((ClientSsoConfiguration)e.NewValue);
        }
        /// <summary>
        /// Uses a GET navigation when the SsoRequest has no PostData, otherwise a form POST to the
        /// same URL.
        /// </summary>
        private void RedirectToIdentityProvider(SsoRequest sso)
        {
            try
            {
                if (sso.PostData == null)
                {
                    Browser.CoreWebView2.Navigate(sso.Url.AbsoluteUri);
                }
                else
                {
                    string post_headers = "Content-Type: application/x-www-form-urlencoded\r\n";
                    // Keys and values are percent-encoded and joined with "&". For example, pairs
                    // (a, "x y") and (b, "1") become "a=x%20y&b=1", which is then encoded as UTF-8
                    // bytes.
                    byte[] post_data = System.Text.Encoding.UTF8.GetBytes(string.Join("&", sso.PostData.Select(x =>
                    {
                        return System.Uri.EscapeDataString(x.Key) + "=" + System.Uri.EscapeDataString(x.Value);
                    })));

                    MemoryStream h = new MemoryStream(post_data.Length);
                    h.Write(post_data, 0, post_data.Length);
                    // Rewinds the stream so the request body is read from its first byte.
                    h.Seek(0, SeekOrigin.Begin);

                    // The header string holds the single Content-Type line, which tells the server
                    // the body is form-encoded.
                    CoreWebView2WebResourceRequest r = Browser.CoreWebView2.Environment.CreateWebResourceRequest(sso.Url.AbsoluteUri, "post", h, post_headers);
                    Browser.CoreWebView2.NavigateWithWebResourceRequest(r);
                }
            }
            catch (Exception)
            {
            }
        }

        // Show the provided fault in the browser
        // Note that the normal error notification channel cannot be used, as this login flow is
        // async, and hence the fault passes back to an unrelated execution context, namely the
        // Webview callback.
        public void ShowFault(Fault fault)
        {
            // A basic error display HTML page passed into the web browser
            string content =
                @"<html>
<head>
    <title>Basic Web Page</title>
</head>
<body style=""background-color: #041359; margin: 0px;"">
    <div style=""display: flow; flex-direction: column; align-items: center; gap: 16px; position: relative; width: 278px; height: 100%; margin: 0 auto; background: #FFFFFF; border-radius: 8px;"">
        <div style=""display: flow; flex-direction: column; align-items: center; padding: 20px; gap: 16px; position: relative; width: 238px; height: auto;"">
            <div style=""display: flex; flex-direction: column; align-items: center; padding: 20px 0px; gap: 40px; width: 238px; height: 200px; flex: none; order: 0; align-self: stretch; flex-grow: 0; "">
                <div style=""width: 129.22px; height: 28px; flex: none; order: 0; flex-grow: 0;"">
                    <img src=""data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAIIAAAAcCAYAAACtb2fOAAAACXBIWXMAAAsTAAALEwEAmpwYAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAqJSURBVHgB7VpdbhvJEa7uIYEFsmtNYGmxD4kz1CbPpk9g6gQrncDUBnm2fALRJ5D2OUhIn8DSCUSdwMxzYmtsPySwtMjITgDDJrvyVc9fz3A4HFprBLL9ARLnp7v6r7rqq+pRtAx/PuuRp7dJ6bu4C/DnJ28m+AvJ8DHp2Zh2OyF9wbWFWvhGFKDV2sdVj5bB8C798daIvuDaYl4RhmfY8e0DIu5TI3BIu7c69AXXGq3C3fCfAdH0MRa3u7AG03OozxplLkLt0kfC1+tBT5Puoc3f4fYS7YZ6ao6iKAybyvD9wJ+1vW1l7Jik35dMZuLNaJzKkTJvk/G8Lcn+yg8C+0sUoXyU94vuEusgkTd+83N4VDOGLsZg5cgYDNr/z0U4plX6zxykz5iz/kfL6le1P1Nm/N/zcOKWK1qE4csn+F9WAmnsJ/yBB/x2nJcVy9HqFp6liN0KrMp050O4w431YE8pLW7JryzAPFZT3l2mEJCzDzl71XI4ZObR64vw4Y2NzkiRuidPFeut6OIf47TU2sYmJ5fh5fmzTiJzUJaGxd19cx6O0ntZAI/UPinVo+pBhFDOB9ECBVql/1V1bftKYQ1U9aZmOlJT8yCdw1wRhi9l4gel4ujkdBeLuVTzYhnWogwp5xWiPFu0Am5sbA7RqX6DopEisxWVNFsgu4hb6vHiRciB3TXAZPcpJsJ1ioC5M4eK7MLM98Uzd6J/xZO6SFkWtV+1mDc2goMFbS2t798Mtlnrx7QUUMb3vCXKECtCvIBnpVIPsYgDaopYkaq0d6vSalRgfvDqFB0cEatQ7rDrukrT/czMyQK8xwKULEPFJEZs6JHWamKYfax2N7UAZdQpQlketlGkoGxMfPb6/Jl1kfNKoE6xc49gnidJAwEr3nfGQMqYHdcy+De/77PmYXqPDoy0UcdQ7Agr77M291Grl/cZG8JxNeizrGWQvAzZqJ/y9s025N3P+8fjy/OzrZgj8PsBGnHGaQnggJogcwNUZYIiRBQBNYAdPHG2eNjtu5FjahOM/e+CI55ht8cmz+e2kgnbWiQHY5mI1l+W/CnkDNjoE3dBmkApfkTveM+VJxYo+cUi50qAKX0YvXo6qBAz8r/dHDDTvu2hVgeom/l8o2g7XQ1RglTJHBytbXROUmUwpGS8Y7kWl0DkbBSNsb86C526Y38jmDDpRNFUT/qvkx7/UGxnttycC0cYvjiAEqBDlUogbqXTNKzEDthPr+0EziuBhZhf5fEOxdyF0oFkcpTJd7rKTF9UKUebrVxOA0CeKEFZXraAbTXI+oEFjF49GywSFb/jcSI4mHl5mI5NsJbJMeq0uiss7iBipY5hYTJr0lJekJfiMHVXhbbt3ErbsLiYazBhKILsaNecM58uJXh/eQ4NbMH8qAofxlJX3MFOU25R0GJMdt0E2oFgcJjoR+n9zPO25dcqhMML4AYe1jFrK4ctEW4EWKLjOnlwN9mG0mSWyjWGszJK66wudutlJgduwE8iFxfiCuAWO69fPd12SSo6GTo96grxpgqIO7g8f9qTuZZ5aKGlXqEE80IWW0EGC30jG13MDhuTywQ2vMnap+ibje/7y2sZP+W6Kgl3py3qek4J7z0dLZOiW2bEM71PDcCeGS96lyhztqFm5HUxjm6dPCV8Jb12Qnat6AiKniiG6sL9na2tb8qzUwk9W1OaiEJWKiXeUduuhZUNvnIAN3IfluVYwlyEnZOqaKuFHhTJndZzLDzHWzTQDqzhcyFWRM36H5xmVq6fVl1NOVGqq5RB2/yANYuc9y1qEmfLbgC5oibwTGuxNWDMY6FLDcZQCN5Vtg7R+dMRoicQWofUxbxh2xPJbRBCKMYMVqecj5AxgwNswaqIy05zPYGQbBDo+6yFTHZCWKOHbi5Fux1YCrvT2SEu4gbgr3+81bvaWQM370NzrGSVrgpPe7/oGEAQ95RN1lVzBFEMT+kTCbddjiSQkFrCWWwKcZ8V86ACrfUQluYESmMtEaIGjgqquYzlSyj41xdoAKGMmg0q3UDMO3L8qTOulSmyMvCpYm9AK0C1pqH8zswswgDTx4FM0DKr4Pt/6DIM+VVRajtCGLqzkgCl5gktLANJhPEdOMLM62EXI3yWaInvZtWQczGxK3hQqBuTxL5c++u/78Gl9JTlT3ybHEvBBGXwg04LljQsmCjFtX7N4sdb/YXvYh5x4jwRV3OHaqBJTRyTvubG8avAa9OE3TVt2WhmXF/JLB/v6m37NJ1OmrimJkgWdZQJh2Ig9D3AlG3LPUx+H4u5kBgn8znO6q9v7rGig/TWtHQfPM0bF2rNhZKr4n2vcMv8fHmVmUPqVNePiVctJF/wdalcPGFpSCahpDqolSFxvxO2XgXltjG5e8vqyDi/QRaw/FzGdePm5iF4wONFbal3xs0tZGclYgVvYKHX1jsni+Yxunh2mLiNGIpua9r9jexYR5NUgPzANn0wSgyclzN30WS3Y1jAOb/nQiZKMm/iI0F8ztyy2B35AKFUMplVsmwaui2JqdUSSnVgzv054vPKsM9pX5JPQ7iTxyCr/04XzbdnBPrEZlDBA2o2RWFMX7XjexmTkt0ON2CUvkdNYOgydmpmLuY9QMIooFVh08wuxwCZbJhQ0h4PKE8SBRjQk18lRCZFrO3BHiYq2ynwcYVTuNiv5jtTJlNkyQ6TsFT+5Jrb+mzhgcwH4vWFTRKlUZco2gl2fL9czipy27L6IO4jR2mKOP4tWLVhWaFkHkzb2XCSe0nOXNyNIPxBUt7l9tGne26KXcLi5KzBniRKftrRMokIkGFsGg1UHVqt+MEKGGw/T306/RAeI1BxWjl7JZlDpFDL2bNkt580WWjJrKWp3ljk4rOG8rvKMcT+u5S6TscgBNvyFufd/OGZMHnMw5OiZCgYcixxuK+kfjYP5ZNPN/1cbJ8q5xAp6I5z+ijuQJV8EgQYpCDrFjNWIlm8sjuZIMKoJYlV8K3ZhzIsPQNAetSb9atSqCkQWh0WYvEiwOyRyoa/rFvsVRXBjqFSGaqGAEVm3qk8QY1PEGVea8PS+DyjmIltvhFwDoN0veUchefDlwP8ryBPohBIhxoTa6XA87pIgQmx7M13dkVrUkIaLiWHR7edVxLq/s3QbPRmwVnEIlkSepFGvsKoSE4hhaCmLqVuseVbhfRaU+swOv/7hBrC35ADMAnh3JDNtoIcP8z/O3NYF1lI381MDVS8oPk8KHqOCOVIK31Up5hO+3edx5VzWPGp2iJlaIqrKUEVEh8ZrRqONcsjYPdavhCj6a5fFQlh9Vf5uqpCRkAfMA9N2leVtYYv+jH7b3aE7OBopQ9ZPgLEpBrSP4B1b8N6jS8vnu3Uly+e/eMg59e/VPx/naAWvokTQ32y7HKJQtizBhzBNvwA5WMiNofOwpK5U+WDbdnYGmTsnZmPX1+cXSF0vr5QjUoNX/bAD3rFwyFhsPC1hGTQ/9ECVGHt282znKixPWB583PuD8VM2pNKZclYkD5Hfr5TRz4/ZTRThGuGJPxyTt8yhMlvUK5Txb4/J3ySiiCwyiCJp+WfomVhJH3G+GQVIUVlCIfwSz6ItR+VTs3ocySHZfwPdgR3qSwl8LQAAAAASUVORK5CYII="" />
                </div>
                <div style=""display: flex; flex-direction: column; align-items: center; padding: 0px; gap: 12px; width: 238px; height: 92px; flex: none; order: 1; align-self: stretch; flex-grow: 0;"">
                    <div style=""display: flex; flex-direction: column; align-items: center; padding: 0px; gap: 8px; width: 238px; height: 48px; flex: none; order: 0; align-self: stretch; flex-grow: 0;"">
                        <div>
                            <img src=""data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAABIAAAAQCAYAAAAbBi9cAAAACXBIWXMAAAsTAAALEwEAmpwYAAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAE3SURBVHgBpVPBUcMwELy74B8PPXjwQ1SQ0AGpAEohFZB0AJXEHZASVAAzUX7MJA/Bi5ngOyTL9hgjQSA7I4902luvpDuEBE7P9DUJ3SLBjV/qGBUjgIb2vHDO2mEO9hdKacUF3CPQHfwAAX5429pZUiiISIFPPjSBgyAG9zL17lxYURsOTg4XqT1MYk7PkXejpaB1ki4wq4QtES3T+zx1O7ui6AbnkAUZQXC5XfaPUrMaW2P4J5qXbe/oL3fzDTp8Tn5jVfShiNtayiMKCWz8+S5SBF+Yy6/VNoSYmldPEcocDUd8GUZWxld7J0TCWSF4b0YGNOJFJxTqQAAek3/09ZWrsZDjXmLfHdUir9v1VeesnYSeCb2TczZ0Erj9WPI91LnWXOEco7txw9xIBSUhlW73vBrmfAIYKHbJ7AljggAAAABJRU5ErkJggg=="" />
                        </div>
                        <div style=""width: 238px; height: 24px; font-family: 'Segoe UI'; font-style: normal; font-weight: 700; font-size: 16px; line-height: 24px; text-align: center; color: #0F1522; flex: none; order: 1; align-self: stretch; flex-grow: 0;"">" + WebUtility.HtmlEncode(fault.Problem) + @"</div>
                    </div>
                    <div style=""width: 238px; height: 32px; font-family: 'Segoe UI'; font-style: normal; font-weight: 400; font-size: 12px; line-height: 16px; text-align: center; color: #0F1522; flex: none; order: 1; align-self: stretch; flex-grow: 0;"">For more information please contact your administrator.</div>
                </div>
            </div>
        </div>
    </div>
</body>
</html>";
            // Replaces the current page with the generated HTML. The fault's Problem text was
            // HTML-encoded, so any markup in it is shown as plain text.
            Browser.CoreWebView2.NavigateToString(content);
        }

        /// <summary>
        /// Signature for handlers of the bubbling ValidationFailed event. The arguments carry the
        /// error message passed to RaiseValidationFailedEvent.
        /// </summary>
        public delegate void ValidationFailedHandler(object sender, ValidationFailedEventArgs args);
    }
}
