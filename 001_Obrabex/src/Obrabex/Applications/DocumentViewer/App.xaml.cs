/*
 * Starts the viewer: sets the browser emulation registry value, applies the embedded license to
 * each Aspose library, parses the command line and opens one DocumentViewerWindow. The parsed
 * arguments live in a static field that GetUserPrincipleName and UsePDFJSMode read later, so those
 * calls rely on OnStartup having parsed them first. Any startup failure is traced, shown in a
 * message box and shuts the application down.
 */
using System;
using System.Reflection;
using System.Windows;
using System.IO;



namespace Obrabex.Applications.DocumentViewer
{
	public partial class App : Application
	{
		public static string MessageBoxTitle = "Secure Document Viewer";
		private static Obrabex.Common.Diagnostics.TraceSourceEx s_trace = Obrabex.Common.Diagnostics.TraceSourceEx.Create("SecureAccessViewer");
		private static CommandLineArguments s_args = new CommandLineArguments();

		public static void Trace<T>(T code, params Object[] args) where T : struct
		{
			s_trace.Trace<T>(code, args);
		}

		public static void TraceVerbose(String message)
		{
			s_trace.TraceVerbose(message);
		}

		public static string GetUserPrincipleName()
		{
			return s_args.UserPrincipleName;
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			try
			{
				Trace(EventIds.AppStartup2, "Standalone", String.Join(" ", e.Args ?? new String[0]));

				setBrowserCompatability();

				license(s => { new Aspose.Words.License().SetLicense(s); });
				license(s => { new Aspose.Cells.License().SetLicense(s); });
				license(s => { new Aspose.Diagram.License().SetLicense(s); });
				license(s => { new Aspose.Pdf.License().SetLicense(s); });
				license(s => { new Aspose.Slides.License().SetLicense(s); });

				s_args.Parse(e.Args);
				DocumentConverter.Initialize();
				
				DocumentViewerWindow window = new DocumentViewerWindow();
				window.Show();

				// A non-empty Document argument wins; otherwise the filename, node id and key
				// arguments are used.
				if (!String.IsNullOrEmpty(s_args.Document))
				{
					window.LoadDocument(s_args.Document);
				}
				else
				{
					window.LoadDocument(s_args.Filename, s_args.NodeId.Value, s_args.Key);
				}

				window.Activate();
			}
			catch (Exception ex)
			{
				Trace(EventIds.StartupFailed1, ex.ToString());

				MessageBox.Show("Unable to open the Switch Document Viewer\r\n\r\n" + ex.Message, MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				Application.Current.Shutdown();
			}


			base.OnStartup(e);
		}

		private void license(Action<Stream> action)
		{
			// Each library gets its own freshly opened stream of the embedded license resource,
			// disposed once its action returns.
			using (Stream s = GetResourceStream(new Uri("Aspose.Total.lic", UriKind.Relative)).Stream)
			{
				action(s);
			}
		}

		private void setBrowserCompatability()
		{
			Trace(EventIds.SettingBrowserCompatibilityMode0);

			string keyName = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";
			// Opens the per-user key for writing, creating it when absent, then writes a value
			// named after this executable, e.g. an assembly named Viewer gives Viewer.exe.
			using (var root = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyName, true) ?? Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyName))
			{
				root.SetValue(Assembly.GetExecutingAssembly().GetName().Name + ".exe", 9000);
			}
		}

		public static bool UsePDFJSMode()
		{
			using (var reg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer"))
			{
				if (reg != null)
				{
					Version ver;
					// A missing key, missing value or unparsable version gives false; e.g. version
					// 11.0 passes the major check and then defers to the mode arguments.
					if (Version.TryParse(reg.GetValue("Version", "") as string, out ver))
					{
						return ver.Major >= 9 && usePdfJsMode();
					}
				}
			}

			return false;
		}

		private static bool usePdfJsMode()
		{
			// With no mode arguments PDF.js mode is the default; otherwise only a first mode of
			// pdfjs, in any letter case, selects it.
			return (s_args.Modes == null || s_args.Modes.Length == 0 || String.Equals(s_args.Modes[0], "pdfjs", StringComparison.OrdinalIgnoreCase));
		}
	}
}
