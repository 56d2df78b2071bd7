/*
 * Hosts a PDF viewer inside the Browser control: in PDF.js mode it loads an embedded HTML page,
 * exposes a JSObject to its script and re-injects helper scripts after every navigation. Toolbar
 * buttons, the scale box and the page box forward to the JSBrowerHelper, while SetTotalPages and
 * SetCurrentPage refresh the page display and button states. EnableBlur hides the document behind
 * a message except while this control shows its own dialogs. Navigations inside the page are
 * cancelled, with launch links raised as LaunchExternal and web links opened externally after
 * confirmation.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;



namespace Obrabex.Applications.DocumentViewer
{
	public partial class PDFViewerControl : UserControl, IViewer
	{
		private int _totalPages;
		private int _currentPage;
		private readonly JSBrowerHelper _jsHelper;
		/// <summary>
		/// True while this control shows a message box, so EnableBlur leaves the document visible
		/// during that dialog.
		/// </summary>
		private bool _supressDocHide;
		/// <summary>
		/// Changed only by ToolbarFind_Click, which uses it to alternate between opening and
		/// closing the find bar.
		/// </summary>
		private bool _findBarOpen;

		public event EventHandler<LaunchExternalEventArgs> LaunchExternal;

		public PDFViewerControl()
		{
			InitializeComponent();
			_jsHelper = new JSBrowerHelper(Browser);
		}

		protected override void OnInitialized(EventArgs e)
		{
			base.OnInitialized(e);
			
			// Any failure here, such as a missing resource or a registry error, is swallowed and
			// leaves the browser without the viewer page.
			try
			{
				if (App.UsePDFJSMode())
				{
					Browser.NavigateToStream(Assembly.GetExecutingAssembly().GetManifestResourceStream("Obrabex.Applications.DocumentViewer.html.full_viewer.html"));
					Browser.ObjectForScripting = new JSObject(this);
					Browser.Navigating += onNavigating;
					Browser.Navigated += (o, a) => _jsHelper.InjectScripts();
				}
			}
			catch(Exception)
			{ }
		}

		protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
		{			
			// F5 is marked handled here so it does not reach the Browser control.
			if (e.Key == System.Windows.Input.Key.F5)
				e.Handled = true;

			base.OnPreviewKeyDown(e);
		}

		public void EnableBlur(bool enabled)
		{
			// If enabled is true while hiding is suppressed, the else branch runs and everything
			// is shown.
			if (enabled && !_supressDocHide)
			{
				Browser.Visibility = PDFViewerToolbar.Visibility = PDFViewerStatusBar.Visibility = Visibility.Hidden;
				showMessage();
			}
			else
			{
				Browser.Visibility = PDFViewerToolbar.Visibility = PDFViewerStatusBar.Visibility = Visibility.Visible;
				hideMessage();
			}
		}

		public void OpenDocument(byte[] data, string location)
		{
			if (App.UsePDFJSMode())
			{
				// The watermark is the user principal name plus a trailing space; the PDF bytes
				// travel to the page as Base64, e.g. 3 bytes become 4 characters.
				string watermarkText = string.Format("{0} ", App.GetUserPrincipleName());
				_jsHelper.SetWatermarkText(watermarkText);
				_jsHelper.LoadPdfDocument(Convert.ToBase64String(data), location);
				Next.IsEnabled = Previous.IsEnabled = ZoomIn.IsEnabled = ZoomOut.IsEnabled = ComboScale.IsEnabled = true;
			}
		}

		public void SetTotalPages(int count)
		{
			_totalPages = count;
			updatePageInfo();
		}

		public void SetCurrentPage(int page)
		{
			_currentPage = page;
			// E.g. page 1 of 1 disables both buttons, while page 3 of 5 enables both.
			Previous.IsEnabled = !(_currentPage == 1);
			Next.IsEnabled = !(_currentPage == _totalPages);
			updatePageInfo();
		}

		protected virtual void OnLaunchExternal(LaunchExternalEventArgs args)
		{
			if (LaunchExternal != null)
				LaunchExternal(this, args);
		}

		private void onNavigating(object sender, NavigatingCancelEventArgs args)
		{
			if (args.NavigationMode == NavigationMode.New)
			{
				if (args.Uri.Scheme == "launch")
				{
					LaunchExternalEventArgs eventArgs = new LaunchExternalEventArgs(args.Uri.GetComponents(UriComponents.Host | UriComponents.Path, UriFormat.UriEscaped),
						args.Uri.Fragment.TrimStart('#'));
					OnLaunchExternal(eventArgs);
				}
				if (args.Uri.Scheme == "http" || args.Uri.Scheme == "https")
				{
					_supressDocHide = true;
					if (MessageBox.Show("You are about to open an external link do you want to continue", "Secure Document Viewer", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
					{
						try
						{
							System.Diagnostics.Process.Start(args.Uri.ToString());
						}
						catch(Exception ex)
						{
							MessageBox.Show("Failed to start external browser", "Secure Document Viewer", MessageBoxButton.OK, MessageBoxImage.Exclamation);
							App.Trace(EventIds.FailedToStartBrowser2, args.Uri.ToString(), ex.ToString());
						}
					}
					_supressDocHide = false;
				}
			}

			// Every navigation reaching this handler is cancelled, whatever its scheme, so links
			// never replace the hosted page.
			args.Cancel = true;
		}

		private void Next_Click(object sender, RoutedEventArgs e)
		{
			_jsHelper.NextPage();
		}

		private void Previous_Click(object sender, RoutedEventArgs e)
		{
			_jsHelper.PreviousPage();
		}

		private void ZoomIn_Click(object sender, RoutedEventArgs e)
		{
			_jsHelper.ZoomIn();
		}

		private void ZoomOut_Click(object sender, RoutedEventArgs e)
		{
			_jsHelper.ZoomOut();
		}

		private void ComboScale_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBoxItem item = ComboScale.SelectedItem as ComboBoxItem;
			// _jsHelper is checked because SelectionChanged can fire during InitializeComponent,
			// before the constructor assigns it.
			if (item != null && _jsHelper != null)
			{
				_jsHelper.SetScale(item.Tag.ToString());
			}
		}

		private void updatePageInfo()
		{
			ToolBarPageNumber.Text = _currentPage.ToString();
			ToolBarTotalPages.Text = ("of " + _totalPages.ToString());
		}

		private void showMessage()
		{
			DoubleAnimation animation = new DoubleAnimation();
			animation.From = 0.0d;
			animation.To = 1.0d;
			animation.Duration = new Duration(TimeSpan.FromMilliseconds(150));

			HiddenText.BeginAnimation(UserControl.OpacityProperty, animation);
			HiddenText.Visibility = Visibility.Visible;
		}

		private void hideMessage()
		{
			DoubleAnimation animation = new DoubleAnimation();
			animation.From = 1.0d;
			animation.To = 0.0d;
			animation.Duration = new Duration(TimeSpan.FromMilliseconds(100));
			// Visibility switches to Hidden only once the fade-out completes, so the text stays
			// visible while fading.
			animation.Completed += (o, a) => HiddenText.Visibility = Visibility.Hidden;

			HiddenText.BeginAnimation(UserControl.OpacityProperty, animation);
		}

		private void ToolBarPageNumber_Submit(object sender, RoutedEventArgs e)
		{
			int pageNumber = 0;
			// E.g. with 10 pages, entering 12, 0 or abc shows a warning and restores the current
			// page number, while 4 is passed to the page.
			if (int.TryParse(ToolBarPageNumber.Text, out pageNumber))
			{
				if (pageNumber <= 0)
				{
					showWarning("Page number must be larger than zero");
					ToolBarPageNumber.Text = _currentPage.ToString();
				}
				else if (pageNumber > _totalPages)
				{
					showWarning("There is no page number " + pageNumber.ToString());
					ToolBarPageNumber.Text = _currentPage.ToString();
				}
				else
					_jsHelper.SelectPage(pageNumber);
			}
			else
			{
				showWarning("You have not entered a valid page number");
				ToolBarPageNumber.Text = _currentPage.ToString();
			}
		}

		private void showWarning(string message)
		{
			_supressDocHide = true;
			MessageBox.Show(message, "Secure Document Viewer", MessageBoxButton.OK, MessageBoxImage.Exclamation);
			_supressDocHide = false;
		}

		private void TextBoxSearch_Submit(object sender, RoutedEventArgs e)
		{

		}

		private void ToolbarFind_Click(object sender, RoutedEventArgs e)
		{
			if (_findBarOpen)
			{
				_jsHelper.CloseFindBar();
				_findBarOpen = false;
			}
			else
			{
				_jsHelper.OpenFindBar();
				_findBarOpen = true;
			}
		}
	}
}
