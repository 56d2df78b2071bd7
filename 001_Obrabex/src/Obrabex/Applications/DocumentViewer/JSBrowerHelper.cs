/*
 * Drives an HTML viewer page inside a WPF WebBrowser by injecting embedded CSS and JavaScript and
 * calling the page's script functions. InjectScripts must run once the document has loaded: it
 * appends stylesheets and scripts from the assembly's resources to the page head, then passes the
 * page a worker script file. That worker script is copied from resources into the Internet cache
 * folder and rewritten only when its MD5 hash differs from the resource. The public methods
 * forward to named page functions through invokeScript, which wraps failures in
 * ScriptExecutionException.
 */
using System.Linq;
using mshtml;
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

using Microsoft.CSharp.RuntimeBinder;
namespace Obrabex.Applications.DocumentViewer
{
  class JSBrowerHelper
  {
    private const string NAMESPACE = "Obrabex.Applications.DocumentViewer.html.";
    private readonly System.Windows.Controls.WebBrowser _browser;

    private static Uri getWorkerScriptUri()
    {
      string dir = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
      var workerScriptFilename = "sdx.pdf.worker.js";
      // A fixed file name in the Internet cache folder, so later runs find and reuse the same
      // copy.
      var filename = Path.Combine(dir, workerScriptFilename);

      using (var input = Assembly.GetExecutingAssembly().GetManifestResourceStream(NAMESPACE + "pdf.worker.js"))
      {
        App.Trace(EventIds.SavingWorkerScript1, filename);

        if (!File.Exists(filename))
        {
          using (var output = File.Create(filename))
            input.CopyTo(output);
        }
        else
        {
          bool copyFile = false;

          using (var fs = File.OpenRead(filename))
          {
            var md5 = System.Security.Cryptography.MD5.Create();
            var cachedHash = md5.ComputeHash(fs);

            // Hashing reads the resource to its end, which is why it is rewound before any copy
            // below.
            var resourceHash = md5.ComputeHash(input);
            // Compares content hashes so a changed resource replaces a stale cached copy while an
            // identical one is left alone.
            copyFile = !resourceHash.SequenceEqual(cachedHash);
          }

          if (copyFile)
          {
            using (var output = File.Create(filename))
            {
              input.Seek(0, System.IO.SeekOrigin.Begin);
              input.CopyTo(output);
            }
          }
        }
      }

      // The path is turned into a file URI, and loadWorkerScript passes its AbsoluteUri form to
      // the page.
      return new Uri(filename);
    }

    public JSBrowerHelper(System.Windows.Controls.WebBrowser browser)
    {
      if (browser == null)
        throw new ArgumentNullException("browser");
      _browser = browser;
    }

    public void InjectScripts()
    {
      var doc = _browser.Document as HTMLDocument;

      if (doc == null)
        throw new ScriptException("Document not loaded");

      // Styles, then scripts, are appended to head in this order; the worker script is passed only
      // after all of them.
      injectCss(doc, "viewer.css");
      injectCss(doc, "progress.css");

      injectScript(doc, "compatibility.js");
      injectScript(doc, "l10n.js");
      injectScript(doc, "stackblur.js");
      injectScript(doc, "pdf.js");
      injectScript(doc, "viewer.js");
      injectScript(doc, "switch.js");

      loadWorkerScript();
    }

    /// <summary>
    /// Calls the same page function as loadWorkerScript, but with a caller-supplied path instead of
    /// the cached file.
    /// </summary>
    public void SetWorkerScriptSrc(string filePath)
    {
      invokeScript("loadWorkerScript", filePath);
    }

    private void loadWorkerScript()
    {
      invokeScript("loadWorkerScript", getWorkerScriptUri().AbsoluteUri);
    }

    public void LoadPdfDocument(string pdfBase64Data, string dest = null)
    {
      // With two values this binds to the params overload, so dest is passed even when null.
      invokeScript("loadPdfDocument", pdfBase64Data, dest);
    }

    public void ZoomIn()
    {
      invokeScript("zoomIn");
    }

    public void ZoomOut()
    {
      invokeScript("zoomOut");
    }

    public void NextPage()
    {
      invokeScript("nextPage");
    }

    public void PreviousPage()
    {
      invokeScript("prevPage");
    }

    public void SetScale(string scale)
    {
      invokeScript("setScale", scale);
    }

    public void SetWatermarkText(string value)
    {
      invokeScript("setWatermarkText", value);
    }

    public void EnableBlur(bool enabled)
    {
      // The flag goes to the page as the string "1" or "0".
      invokeScript("setDocumentBlur", enabled ? "1" : "0");
    }

    public void SelectPage(int pageNumber)
    {
      invokeScript("selectPage", pageNumber.ToString());
    }

    public void OpenFindBar()
    {
      invokeScript("openFindBar");
    }

    public void CloseFindBar()
    {
      invokeScript("closeFindBar");
    }

    private void injectCss(HTMLDocument document, string resourceName)
    {
      try
      {
        using (var input = Assembly.GetExecutingAssembly().GetManifestResourceStream(NAMESPACE + resourceName))
        using (var sr = new StreamReader(input))
        {
          var head = document.getElementsByTagName("head").item(0, Type.Missing);
          // Index -1 adds the stylesheet at the end of the document's style sheet collection.
          var style = document.createStyleSheet("", -1);
          style.cssText = sr.ReadToEnd();
          ((dynamic)head).appendChild(style);
        }
      }
      catch (Exception)
      {
      }
    }

    private void injectScript(HTMLDocument document, string resourceName)
    {
      try
      {
        using (var input = Assembly.GetExecutingAssembly().GetManifestResourceStream(NAMESPACE + resourceName))
        using (var sr = new StreamReader(input))
        {
          var head = document.getElementsByTagName("head").item(0, Type.Missing);
          var scriptObject = document.createElement("script");
          (scriptObject as IHTMLScriptElement).text = sr.ReadToEnd();
          ((dynamic)head).appendChild(scriptObject);
          ((dynamic)head).appendChild(scriptObject);
        }
      }
      catch (Exception e)
      {
        throw new ScriptException("Failed to inject script: " + resourceName, e);
      }
    }

    private void invokeScript(string scriptName, string argument)
    {
      // Wraps one string in an array for the params overload, so a null argument still goes to the
      // page as one value.
      invokeScript(scriptName, new string[] { argument });
    }

    private void invokeScript(string scriptName, params object[] args)
    {
      try
      {
        // With no arguments, the overload that takes only the function name is used.
        if (null == args || args.Length == 0)
          _browser.InvokeScript(scriptName);
        else
          _browser.InvokeScript(scriptName, args);
      }
      catch (Exception e)
      {
        throw new ScriptExecutionException(scriptName, "Failed to execute JS method", e);
      }
    }
  }
}
