/*
 * Loads one document into this window, either from a file path or as a node of a container opened
 * with a Secret key, and routes every load through show, which picks the view from the extension.
 * PDF bytes go to the pdf.js control, or wait until its page has loaded. Other formats are
 * converted to XPS, copied to a temporary file and kept open in _xps until closeXps or the window
 * closes. _reader and _node keep the container and current node so list selections and launch
 * links can open neighbouring documents. LoadDocument traces and rethrows failures, while
 * user-triggered opens report them in a message box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Xps.Packaging;
using Obrabex.Applications.DocumentViewer.Internal;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.Container;

namespace Obrabex.Applications.DocumentViewer
{
	/// <summary>
	/// The viewer's only window: PDFs go to the pdf.js control, .pdx files list the PDFs of a container folder, and
	/// every other type is converted to XPS for the secure document viewer.
	/// </summary>
	public partial class DocumentViewerWindow : Window
	{
		/// <summary>
		/// Stays null for documents loaded by path; a non-null reader is what enables .pdx handling
		/// and node-relative links.
		/// </summary>
		private ContainerReader _reader;
		private INode _node;
		/// <summary>
		/// Set only by the path overload of LoadDocument; later showFile calls leave it alone, so
		/// file links always resolve from the first file's folder.
		/// </summary>
		private string _documentPath;
		private XpsDocument _xps;
		private string _xpsFile;
		private bool _pdfPageLoaded;
		/// <summary>
		/// Holds only the latest request: a second PDF opened before the page loads replaces the
		/// first.
		/// </summary>
		private Action _pendingPdf;

		public DocumentViewerWindow()
		{
			InitializeComponent();
			// pdf.js can take a document only once its page has loaded.
			PdfViewer.Browser.LoadCompleted += (o, a) =>
			{
				_pdfPageLoaded = true;
				// Cleared before invoking, so a later LoadCompleted (a page reload) does not open
				// the same document again.
				var open = _pendingPdf;
				_pendingPdf = null;
				open?.Invoke();
			};
		}

		public void LoadDocument(string path)
		{
			App.Trace(EventIds.LoadingDocument1, path);
			try
			{
				// A full path lets GetDirectoryName give an absolute folder when launch links are
				// resolved later.
				_documentPath = Path.GetFullPath(path);
				showFile(_documentPath, null);
			}
			catch (Exception ex)
			{
				App.Trace(EventIds.FailedToLoadDocument1, ex.ToString());
				throw;
			}
		}

		public void LoadDocument(string file, uint nodeId, Secret key)
		{
			App.Trace(EventIds.LoadingDocument1, file);
			try
			{
				// The reader lives until Window_Closed disposes it, because later selections and
				// links read further nodes through it.
				_reader = new ContainerReader(File.OpenRead(file));
				// Run off the UI thread, so that the awaits inside do not wait for this blocked thread.
				Task.Run(() => _reader.OpenAsync(key)).GetAwaiter().GetResult();
				showNode(_reader.FindNode(nodeId), null);
			}
			catch (Exception ex)
			{
				App.Trace(EventIds.FailedToLoadDocument1, ex.ToString());
				throw;
			}
		}

		private void showFile(string path, string destination)
		{
			Title = Path.GetFileName(path) + " - " + App.MessageBoxTitle;
			using (var stream = File.OpenRead(path))
				show(stream, Path.GetExtension(path), destination);
		}

		private void showNode(IFileNode node, string destination)
		{
			_node = node;
			Title = node.Name + " - " + App.MessageBoxTitle;
			// The stream is disposed as soon as show returns, so every branch of show must finish
			// reading it first.
			using (var stream = _reader.OpenNode(node))
				show(stream, Path.GetExtension(node.Name), destination);
		}

		private void show(Stream stream, string extension, string destination)
		{
			// .pdx is only special for container nodes; a .pdx loaded by path falls through to the
			// XPS conversion.
			if (_reader != null && extension.Equals(".pdx", StringComparison.OrdinalIgnoreCase))
			{
				showPdx(stream);
			}
			else if (extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase) && App.UsePDFJSMode())
			{
				// The bytes are copied out because the source stream is closed right after show,
				// while openPdf may run them later.
				var data = new MemoryStream();
				stream.CopyTo(data);
				showViewer(PdfViewer);
				openPdf(data.ToArray(), destination);
			}
			else
			{
				// Conversion runs on a pool thread and is waited for; showXps takes ownership of
				// the returned stream and disposes it.
				showXps(Task.Run(() => DocumentConverter.Current.Convert(stream, extension)).GetAwaiter().GetResult());
			}
		}

		private void openPdf(byte[] data, string destination)
		{
			// Once the page is loaded, errors propagate to the caller, which is LoadDocument
			// (rethrow) or open (message box).
			if (_pdfPageLoaded)
			{
				PdfViewer.OpenDocument(data, destination);
				return;
			}

			// The queued open runs later from LoadCompleted, where no caller can catch, so it
			// reports its own errors.
			_pendingPdf = () =>
			{
				try
				{
					PdfViewer.OpenDocument(data, destination);
				}
				catch (Exception ex)
				{
					App.Trace(EventIds.FailedToLoadDocument1, ex.ToString());
					MessageBox.Show(this, "Unable to open the document\r\n\r\n" + ex.Message, App.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
				}
			};
		}

		private void showXps(Stream xps)
		{
			// The previous package is closed and its temp file deleted before the fields are
			// reused.
			closeXps();
			_xpsFile = Path.GetTempFileName();
			using (xps)
			using (var file = File.Create(_xpsFile))
			{
				// Converter output may still be positioned at its end; a non-seekable stream is
				// copied from wherever it stands.
				if (xps.CanSeek)
					xps.Seek(0, SeekOrigin.Begin);
				xps.CopyTo(file);
			}

			// The package stays open read-only on the temp file until closeXps, since the viewer
			// reads pages from it.
			_xps = new XpsDocument(_xpsFile, FileAccess.Read);
			var sequence = _xps.GetFixedDocumentSequence();
			// Every page is parsed now; a page that fails is only traced, so one bad page does not
			// stop the document from showing.
			foreach (var reference in sequence.References)
				foreach (var page in reference.GetDocument(false).Pages)
				{
					try
					{
						page.GetPageRoot(false);
					}
					catch (Exception ex)
					{
						App.Trace(EventIds.FailedToParsePage1, ex.ToString());
					}
				}

			showViewer(XpsViewer);
			// Builds the control's template now instead of at the next layout pass, before the
			// document and watermark are set.
			XpsViewer.ApplyTemplate();
			XpsViewer.Document = sequence;
			// The watermark appears only when a user principal name is available.
			XpsViewer.ShowWatermark(!String.IsNullOrEmpty(App.GetUserPrincipleName()));
		}

		private void closeXps()
		{
			if (_xps != null)
			{
				// The viewer is detached before the package it reads from is closed.
				XpsViewer.Document = null;
				_xps.Close();
				_xps = null;
			}

			if (_xpsFile != null)
			{
				App.Trace(EventIds.DeleteSecureFile1, _xpsFile);
				try
				{
					File.Delete(_xpsFile);
				}
				catch (Exception ex)
				{
					App.Trace(EventIds.FailedToDeleteFile1, ex.ToString());
				}
				// Cleared even when the delete fails, so a later call does not retry that file.
				_xpsFile = null;
			}
		}

		/// <summary>
		/// Lists the PDFs of each container folder that a string in the .pdx names, relative to the .pdx node.
		/// </summary>
		private void showPdx(Stream stream)
		{
			string text;
			using (var reader = new StreamReader(stream))
				text = reader.ReadToEnd();

			PdxList.Items.Clear();
			// Errors from the tokenizer or parser, such as PdxParserException on an unexpected
			// character, leave showPdx and reach the caller.
			foreach (var path in literals(new PdxObjectParser().Parse(new Tokenizer().Tokenize(text))))
			{
				IDirectoryNode directory;
				try
				{
					// _node is the .pdx node itself here, because showNode sets it before calling
					// show.
					directory = _node.FindRelativeDirectory(path);
				}
				catch (Exception ex) when (ex is DirectoryNotFoundException || ex is FormatException)
				{
					App.Trace(EventIds.PdxParseDirectoryNotFound1, path);
					continue;
				}

				// A null directory lists nothing; only file nodes with a .pdf extension in any
				// letter case are added, each tagged with its node id for
				// PdxList_SelectionChanged.
				foreach (var file in (directory?.Entries ?? Enumerable.Empty<INode>()).OfType<IFileNode>())
					if (Path.GetExtension(file.Name).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
						PdxList.Items.Add(new ListBoxItem { Content = file.Name, Tag = new PdfDocument { Name = file.Name, NodeId = file.NodeId } });
			}

			PdxList.Visibility = Visibility.Visible;
		}

		/// <summary>
		/// Walks depth-first: array items in order and dictionary values (never keys) are searched,
		/// and numbers or other objects are skipped; an array holding a string and then a
		/// dictionary whose value is a string yields the array's string first.
		/// </summary>
		private static IEnumerable<string> literals(IEnumerable<PdxObject> objects)
		{
			foreach (var item in objects)
			{
				if (item is PdxStringLiteral literal)
					yield return literal.Value;
				else if (item is PdxArray array)
					foreach (var value in literals(array.GetItems()))
						yield return value;
				else if (item is PdxDictionary dictionary)
					foreach (var value in literals(dictionary.Values))
						yield return value;
			}
		}

		private void PdxList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Also fires on deselection, when SelectedItem is null and nothing is opened.
			var document = (PdxList.SelectedItem as ListBoxItem)?.Tag as PdfDocument;
			if (document != null)
				open(() => showNode(_reader.FindNode(document.NodeId), null), document.Name);
		}

		/// <summary>
		/// A launch: link names a document relative to the one shown, in the same container or folder.
		/// </summary>
		private void PdfViewer_LaunchExternal(object sender, LaunchExternalEventArgs e)
		{
			// The link's file name is URL-escaped, e.g. "My%20Doc.pdf" becomes "My Doc.pdf".
			var name = Uri.UnescapeDataString(e.Location.Filename);
			open(() =>
			{
				if (_reader == null)
				{
					// Without a container the name is joined to the folder of the first loaded
					// file, and the link's destination is passed on.
					showFile(Path.Combine(Path.GetDirectoryName(_documentPath), name), e.Location.Destination);
					return;
				}

				// The name is looked up from the current node; a missing or non-file node becomes
				// a DocumentOpenException, which open reports.
				var node = _node.FindNode(name) as IFileNode;
				if (node == null)
					throw new DocumentOpenException("Linked document not found: " + name);
				showNode(node, e.Location.Destination);
			}, name);
		}

		/// <summary>
		/// Wraps user-triggered loads so a failure is traced with the name and shown to the user
		/// instead of escaping the event handler.
		/// </summary>
		private void open(Action action, string name)
		{
			try
			{
				action();
			}
			catch (Exception ex)
			{
				App.Trace(EventIds.FailedToLaunchUrl2, name, ex.ToString());
				MessageBox.Show(this, "Unable to open " + name + "\r\n\r\n" + ex.Message, App.MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
			}
		}

		private void showViewer(UIElement viewer)
		{
			// Exactly one viewer is visible for either control passed in; any other element
			// collapses both.
			PdfViewer.Visibility = viewer == PdfViewer ? Visibility.Visible : Visibility.Collapsed;
			XpsViewer.Visibility = viewer == XpsViewer ? Visibility.Visible : Visibility.Collapsed;
		}

		private void Window_Activated(object sender, EventArgs e)
		{
			// Contents are blurred whenever another window has focus and sharp again when this one
			// is activated.
			enableBlur(false);
		}

		private void Window_Deactivated(object sender, EventArgs e)
		{
			enableBlur(true);
		}

		private void enableBlur(bool enabled)
		{
			PdfViewer.EnableBlur(enabled);
			XpsViewer.EnableBlur(enabled);
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			// Deletes the temporary XPS file and disposes the container reader, which is null for
			// path loads.
			closeXps();
			_reader?.Dispose();
		}
	}
}
