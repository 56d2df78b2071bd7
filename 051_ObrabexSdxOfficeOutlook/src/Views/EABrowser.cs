/*
 * A WinForms window hosts a WebBrowser control and intercepts navigations to "/search/geteml/"
 * paths. The constructor adds an "EAClient:1.0" marker to the URL moniker session user agent
 * before the control is created. Each intercepted URL is fetched again with HttpWebRequest, using
 * the browser's cookies from GetUriCookieContainer and the same user agent. The "Message-Action"
 * response header decides whether the browser goes on to download the URL or whether the
 * navigation is cancelled and the Send event is raised. Status text and progress handlers mirror
 * the browser's state in the status strip.
 */
namespace Obrabex.Sdx.Office.Outlook.Views
{
    using System;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Windows.Forms;
    using System.Text.RegularExpressions;
    using System.ComponentModel;
    using System.Drawing;
    using ControlLibraries.DynamicTextControl;
    using Diagnostics;
    using Obrabex.Common.Diagnostics;
    using Obrabex.Sdx.Mail;
    using Obrabex.Sdx.Office.Outlook.SecureMail.Mediator.Listeners;

    public class EABrowser : Form
    {
        private readonly IDialogMessageCoordinator _dialogMessageCoordinator;
        const int URLMON_OPTION_USERAGENT = 0x10000001;
        const int URLMON_OPTION_USERAGENT_REFRESH = 0x10000002;
        private readonly ITraceSource<AddinEventIds> _trace;
        /// <summary>
        /// Modified user agent, kept so the side request in web_Navigating sends the same string as
        /// the browser session.
        /// </summary>
        private readonly string _ua;

        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        private static extern int UrlMkSetSessionOption(int dwOption, string
            pBuffer, int dwBufferLength, int dwReserved);
        [DllImport("urlmon.dll", CharSet = CharSet.Ansi)]
        private static extern int UrlMkGetSessionOption(int dwOption, StringBuilder pBuffer, int dwBufferLength, ref int pdwBufferLength, int dwReserved);
        [DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InternetSetCookie(string lpszUrlName, string lpszCookieName, string lpszCookieData);
        private const int InternetCookieHttponly = 0x2000;

        [DllImport("wininet.dll", SetLastError = true)]
        public static extern bool InternetGetCookieEx(string url, string cookieName, StringBuilder cookieData, ref int size,
            Int32 dwFlags, IntPtr lpReserved);
        /// <summary>
        /// Raised by web_Navigating for geteml responses whose action does not parse to
        /// Mode.Download; the message is null when the action is "open".
        /// </summary>
        public event EventHandler<SendEmailEventArgs> Send;

        /// <summary>
        /// Returns null when no cookie data is found or both reads fail, so callers must accept a
        /// request without a container.
        /// </summary>
        public static CookieContainer GetUriCookieContainer(Uri uri)
        {
            CookieContainer cookies = null;
            // Starting buffer of 8192 * 16 = 131072 characters.
            int datasize = 8192 * 16;
            StringBuilder cookieData = new StringBuilder(datasize);
            if (!InternetGetCookieEx(uri.ToString(), null, cookieData, ref datasize, InternetCookieHttponly, IntPtr.Zero))
            {
                // The retry sizes its buffer from datasize as left by the failed call.
                if (datasize < 0)
                    return null;
                // Allocate stringbuilder large enough to hold the cookie
                cookieData = new StringBuilder(datasize);
                if (!InternetGetCookieEx(
                    uri.ToString(),
                    null, cookieData,
                    ref datasize,
                    InternetCookieHttponly,
                    IntPtr.Zero))
                    return null;
            }
            if (cookieData.Length > 0)
            {
                cookies = new CookieContainer();
                // WinINet gives "a=1; b=2", but SetCookies splits on commas, so it becomes "a=1,
                // b=2".
                cookies.SetCookies(uri, cookieData.ToString().Replace(';', ','));
            }
            return cookies;
        }

        internal EABrowser(IDialogMessageCoordinator dialogMessageCoordinator, ITraceSource<AddinEventIds> trace)
        {
            _trace = trace;
            _dialogMessageCoordinator = dialogMessageCoordinator;

            var sb = new StringBuilder(1024);
            int cb = 0;
            // cb receives the length including the terminator, so it must be at least 1 for the
            // next line.
            UrlMkGetSessionOption(URLMON_OPTION_USERAGENT, sb, sb.Capacity - 1, ref cb, 0);
            //resize the stringbuilder in the case that it's bigger than what the default
            //provides.
            sb.Length = cb - 1; //take off one at the end because it's a null terminator
            UrlMkSetSessionOption(URLMON_OPTION_USERAGENT_REFRESH, null, 0, 0);

            // Inserts the marker before the first ')'; for example, "Mozilla/4.0 (compatible; MSIE
            // 7.0) X" becomes "Mozilla/4.0 (compatible; MSIE 7.0; EAClient:1.0) X". A string
            // without ')' is left unchanged.
            _ua = Regex.Replace(sb.ToString(), "(^.+?)\\)", @"$1; EAClient:1.0)");
            // Done before InitializeComponent creates the browser control, so its requests carry
            // the marker.
            UrlMkSetSessionOption(URLMON_OPTION_USERAGENT, _ua, _ua.Length, 0);

            InitializeComponent();

            statusLabel.Text = string.Empty;
            // Matches the cap of 100 applied in web_ProgressChanged.
            toolStripProgressBar1.Maximum = 100;
        }

        private void EABrowser_Load(object sender, EventArgs e)
        {
            webBrowser1.ScriptErrorsSuppressed = true;
            webBrowser1.StatusTextChanged += Web_StatusTextChanged;
        }

        private void Web_StatusTextChanged(object sender, EventArgs e)
        {
            statusLabel.Text = webBrowser1.StatusText;
        }

        private void web_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
            Text = webBrowser1.DocumentTitle;
            statusStrip1.Text = FileReaderCache.ObrabexFileReader["GenericDone"];
            // Hides the bar that LoadUrl shows.
            toolStripProgressBar1.Visible = false;
        }

        private void web_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // If this is a "get EML url" things will behave differently.
            try
            {
                // Only paths containing this segment are fetched separately; every other URL is
                // left for the browser to load.
                if (e.Url.GetComponents(UriComponents.Path, UriFormat.Unescaped).IndexOf("/search/geteml/") != -1)
                {
                    var request = (HttpWebRequest)WebRequest.Create(e.Url);
                    request.CookieContainer = GetUriCookieContainer(e.Url);
                    request.UserAgent = _ua;

                    // Blocking request on the UI thread; its cookies and user agent let the server
                    // treat it as the browser session.
                    using var resp = request.GetResponse();

                    var action = resp.Headers.Get("Message-Action");
                    var friendlyUrl = resp.Headers.Get("Message-Location");

                    // Defaults to cancelling, so a response with no "Message-Action" header stops
                    // navigation and raises nothing.
                    var cancel = true;

                    if (action != null)
                    {
                        Mode mode;
                        // If parsing fails, mode keeps its default value, and that value decides
                        // the branch below.
                        Enum.TryParse(action, true, out mode);
                        if (mode == Mode.Download)
                        {
                            // Download lets the browser carry on with the same URL itself.
                            cancel = false;
                        }
                        else
                        {
                            Send?.Invoke(this, new SendEmailEventArgs(
                                    action.Equals("open", StringComparison.InvariantCultureIgnoreCase)
                                        ? null
                                        : new MimeMessage(resp.GetResponseStream()), friendlyUrl, mode));
                        }
                    }

                    // An exception thrown above skips this line, so navigation then continues
                    // while the error dialog is shown.
                    e.Cancel = cancel;
                }

                statusLabel.Text = @"Navigating to " + e.Url?.ToString();
                statusStrip1.Refresh();
            }
            catch (Exception ex)
            {
                _trace.Trace(AddinEventIds.FailedToOpenSecureVaultMessage1, ex);
                _dialogMessageCoordinator.ShowError(FileReaderCache.ObrabexFileReader["SecureVaultTitle"],
                    FileReaderCache.ObrabexFileReader["SecureVaultFailedToOpenMessage"]);
            }
        }

        private void web_ProgressChanged(object sender, WebBrowserProgressChangedEventArgs e)
        {
            if (e.CurrentProgress > 0 && e.MaximumProgress > 0)
            {
                // The arguments are long, so 100 * current cannot overflow int; 50 of 200 gives
                // 25, and any current above max is capped at 100.
                toolStripProgressBar1.Value = (int)Math.Min(100, 100 * e.CurrentProgress / e.MaximumProgress);
            }
        }

        private void web_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            statusLabel.Text = @"Loaded";
        }

        public void LoadUrl(string url, string title)
        {
            // Shown only until web_Navigated replaces it with the document title.
            Text = title;
            statusLabel.Text = FileReaderCache.ObrabexFileReader["GenericLoading"];
            toolStripProgressBar1.Visible = true;
            webBrowser1.Navigate(url);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so the null check matters.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(EABrowser));
            this.statusStrip1 = new StatusStrip();
            this.statusLabel = new ToolStripStatusLabel();
            this.toolStripProgressBar1 = new ToolStripProgressBar();
            this.webBrowser1 = new WebBrowser();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new ToolStripItem[] {
            this.statusLabel,
            this.toolStripProgressBar1});
            this.statusStrip1.Location = new Point(0, 715);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new Size(1046, 22);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // statusLabel
            // 
            this.statusLabel.Name = "statusLabel";
            this.statusLabel.Size = new Size(929, 17);
            this.statusLabel.Spring = true;
            this.statusLabel.Text = "toolStripStatusLabel1";
            this.statusLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // toolStripProgressBar1
            // 
            this.toolStripProgressBar1.Name = "toolStripProgressBar1";
            this.toolStripProgressBar1.Size = new Size(100, 16);
            // 
            // webBrowser1
            // 
            this.webBrowser1.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom)
            | AnchorStyles.Left)
            | AnchorStyles.Right)));
            this.webBrowser1.Location = new Point(0, -3);
            this.webBrowser1.Margin = new Padding(3, 3, 3, 0);
            this.webBrowser1.MinimumSize = new Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new Size(1046, 718);
            this.webBrowser1.TabIndex = 1;
            this.webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.web_DocumentCompleted);
            this.webBrowser1.Navigated += new WebBrowserNavigatedEventHandler(this.web_Navigated);
            this.webBrowser1.Navigating += new WebBrowserNavigatingEventHandler(this.web_Navigating);
            this.webBrowser1.ProgressChanged += new WebBrowserProgressChangedEventHandler(this.web_ProgressChanged);
            // 
            // EABrowser
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1046, 737);
            this.Controls.Add(this.statusStrip1);
            this.Controls.Add(this.webBrowser1);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "EABrowser";
            this.Text = "Loading...";
            this.Load += new EventHandler(this.EABrowser_Load);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private WebBrowser webBrowser1;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel statusLabel;
        private ToolStripProgressBar toolStripProgressBar1;
    }
}
