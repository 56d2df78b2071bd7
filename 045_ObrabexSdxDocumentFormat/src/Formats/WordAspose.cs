/*
 * Wraps one Aspose.Words document behind IDocumentFormat. The constructor applies the embedded
 * license, copies the input into memory, reads MSIP labels from it and loads the document. It
 * loads with a resource callback that skips external resources unless image loading is allowed.
 * Metadata, text extraction, classification, metadata removal and PDF output all work on that
 * single loaded document. Text extraction walks the node tree recursively, writing run and field
 * text, image markers and the text of supported embedded OLE documents, which are loaded through
 * DocumentFormatFactory. Extension methods read a classifier's stamp and write banner text into
 * custom properties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Aspose.Words;
using Aspose.Words.Drawing;
using Aspose.Words.Fields;
using Aspose.Words.Loading;
using Aspose.Words.Properties;
using Obrabex.Sdx.DocumentFormat.Classification;

namespace Obrabex.Sdx.DocumentFormat.Formats
{
	public class WordAspose : IDocumentFormat
	{
		#region Construction/destruction 
		/// <summary>
		/// Runs once per process, even under concurrent first use, and takes the first manifest
		/// resource whose name ends with the license file name. First throws if no such resource
		/// exists.
		/// </summary>
		static readonly Lazy<bool> s_init = new Lazy<bool>(() =>
		{
			Assembly assembly = Assembly.GetExecutingAssembly();

			using (Stream stream = assembly.GetManifestResourceStream(
				assembly.GetManifestResourceNames().First(x => x.EndsWith("Aspose.Total.lic"))))
			{
				new Aspose.Words.License().SetLicense(stream);
			}

			return true;
		}, LazyThreadSafetyMode.ExecutionAndPublication);

		/// <summary>
		/// Reading Value forces the one-time license setup before any document is loaded.
		/// </summary>
		public static void LoadLicense() { var _ = s_init.Value; }

		public void Dispose()
		{
		}

		public string ContentType => _contentType;

		public WordAspose(string filename, Stream stream, string password = null, ConvertLoadOptions options = ConvertLoadOptions.None)
		{
			LoadLicense();
			_password = password;

			try
			{
				Stream memStream = Utils.ToMemoryStream(stream);
				_labels = MsipLabels.TryFromStream(memStream);
				// An unrecognised extension makes getLoadFormat return null, so Aspose falls back
				// to auto-detection.
				_document = new Document(memStream, new LoadOptions()
				{
					LoadFormat = getLoadFormat(filename) ?? LoadFormat.Auto,
					Password = password,
					ResourceLoadingCallback = new WordResouceLoadingCallback((options & ConvertLoadOptions.AllowImages) != 0)
				});
			}
			catch (Aspose.Words.IncorrectPasswordException exc)
			{
				// Translated so callers only need to handle this library's password exception.
				throw new InvalidPasswordException("Invalid password", exc);
			}
			_contentType = _document.BuiltInDocumentProperties.ContentType;
		}
		#endregion 

		#region Metadata/labels 

		/// <summary>
		/// Yields lazily: built-in properties first, then custom ones, then label metadata when
		/// labels were found. Values are turned into strings by Utils.Convert.
		/// </summary>
		public IEnumerable<KeyValuePair<string, string>> GetMetadata()
		{
			foreach (DocumentProperty dp in _document.BuiltInDocumentProperties.OfType<DocumentProperty>())
				yield return new KeyValuePair<string, string>(dp.Name, Utils.Convert(dp.Value));

			foreach (DocumentProperty dp in _document.CustomDocumentProperties.OfType<DocumentProperty>())
				yield return new KeyValuePair<string, string>(dp.Name, Utils.Convert(dp.Value));

			if (_labels != null)
				foreach (KeyValuePair<string, string> kv in _labels.GetMetadata())
					yield return kv;
		}

		#endregion 

		#region Text extraction 
		public void Extract(TextWriter textWriter, TextExtractionOptions options, CancellationToken cancellation)
		{
			if (textWriter == null)
				return;
			// A null writer yields no output at all, while null options fall back to defaults.
			options = options ?? new TextExtractionOptions();
			// This marker is shared by reference across the whole recursion, so a field start seen
			// deep in the tree can hide its later sibling nodes.
			Node skipUntilAfter = null;
			extract(0, textWriter, _document, options, ref skipUntilAfter, cancellation);
		}

		/// <summary>
		/// Depth-first walk that writes children before the node's own trailing output. While a
		/// skip marker is set, every node is swallowed until the marker node itself is reached;
		/// that node is swallowed too, and skipping then ends.
		/// </summary>
		void extract(int level, TextWriter textWriter, Node node, TextExtractionOptions options, ref Node skipUntilAfter, CancellationToken cancel)
		{
			if (skipUntilAfter != null)
			{
				if (node == skipUntilAfter)
					skipUntilAfter = null;
				return;
			}

			// Branches deeper than MaxLevels are dropped silently instead of recursing further.
			if (level > MaxLevels) return;
			cancel.ThrowIfCancellationRequested();

			if (node.NodeType == NodeType.Shape)
			{
				if (node is Shape shape)
				{
					// The classification stamp picture is excluded, so it never appears as
					// content.
					if (shape.IsImage && shape.Name != "SW-CLASSIFY-STAMP")
					{
						int pixels = shape.ImageData.ImageSize.WidthPixels * shape.ImageData.ImageSize.HeightPixels;
						if (pixels >= options.MinImagePixels)
						{
							// Writes one 'K' per 50,000 pixels, capped at 1000; for example,
							// 800×600 = 480,000 pixels gives 9.
							textWriter.WriteLine("{{!{{IMAGE {0}*{1} pixels:{2} bar50k:{3}",
								shape.ImageData.ImageSize.WidthPixels, shape.ImageData.ImageSize.HeightPixels, pixels,
								new string('K', Math.Min(1000, pixels / 50000)));
							if (options.ImageProcessor != null)
							{
								MemoryStream imageStream = new MemoryStream();
								try
								{
									imageStream.Position = 0;
									string imageFilename = null;
									// Only BMP, PNG and JPEG images get a name and reach the image
									// processor. Other types still get the open and close markers.
									switch (shape.ImageData.ImageType)
									{
										case Aspose.Words.Drawing.ImageType.Bmp: imageFilename = shape.ImageData.SourceFullName + ".bmp"; break;
										case Aspose.Words.Drawing.ImageType.Png: imageFilename = shape.ImageData.SourceFullName + ".png"; break;
										case Aspose.Words.Drawing.ImageType.Jpeg: imageFilename = shape.ImageData.SourceFullName + ".jpg"; break;
									}
									// MaxImagePixels is an exclusive upper bound on the area
									// passed to the processor.
									if (imageFilename != null && shape.ImageData.ImageSize.WidthPixels * shape.ImageData.ImageSize.HeightPixels < options.MaxImagePixels)
									{
										shape.ImageData.Save(imageStream);
										imageStream.Position = 0;
										options.ImageProcessor(imageFilename, imageStream, 0, textWriter);
									}
								}
								catch
								{
								}
							}

							// The empty catch above lets a failed save or processor call still
							// reach this closing marker.
							textWriter.WriteLine("IMAGE}}!}}");
						}
					}
					if (options != null && options.MaxNested > 0 && shape.OleFormat != null)
					{
						string oleName = shape.OleFormat.SourceFullName;
						// Name fallback: source name, then suggested name plus extension, then
						// "Unknown" plus extension. GetOleFilename may still return null, which
						// skips the object.
						if (string.IsNullOrEmpty(oleName))
						{
							if (!string.IsNullOrEmpty(shape.OleFormat.SuggestedFileName))
								oleName = shape.OleFormat.SuggestedFileName + shape.OleFormat.SuggestedExtension;
							else if (!string.IsNullOrEmpty(shape.OleFormat.SuggestedExtension))
								oleName = "Unknown" + shape.OleFormat.SuggestedExtension;
						}
						oleName = Utils.GetOleFilename(shape.OleFormat.ProgId, oleName);
						if (oleName != null)
						{
							textWriter.WriteLine("⏺EmbeddedDocument:" + oleName);

							if (DocumentFormatFactory.IsSupported(oleName))
							{
								// The embedded bytes are opened with this document's password and
								// extracted with nesting reduced one level, which bounds recursion
								// through nested embeddings.
								byte[] raw = shape.OleFormat.GetRawData();
								using var s = new MemoryStream(raw, false);
								using (var oleimg = DocumentFormatFactory.CreateAndLoad(oleName, s, _password, options: ConvertLoadOptions.None, allowedTypes: Capabilities.None, nofail: false))
								{
									oleimg?.Extract(textWriter, Utils.CloneOptionsReduceNesting(options), cancel);
								}
							}
						}
					}
				}
			}
			// Shapes are composite too, so after image and OLE handling their child nodes are
			// still walked.
			if (node is CompositeNode composite)
			{
				foreach (Node child in composite.GetChildNodes(NodeType.Any, false))
				{
					extract(level + 1, textWriter, child, options, ref skipUntilAfter, cancel);
				}
			}
			// Emitted after the children so each paragraph's text ends with a line break.
			if (node.NodeType == NodeType.Paragraph || node.NodeType == NodeType.HeaderFooter)
				textWriter.WriteLine();

			if (node.NodeType == NodeType.Run)
			{
				textWriter.Write(node.GetText());
			}
			else if (node.NodeType == NodeType.FieldStart)
			{
				FieldStart fs = (FieldStart)node;
				// Classification DOCPROPERTY fields are hidden entirely, result included. Other
				// fields skip only their code, up to the separator, or to the end when there is no
				// separator, so the displayed result is still written.
				if (options.IgnoreClassification && fs.GetField().GetFieldCode(false).Trim().StartsWith("DOCPROPERTY SW-", StringComparison.Ordinal))
					skipUntilAfter = fs.GetField().End;
				else
					skipUntilAfter = (Node)fs.GetField().Separator ?? fs.GetField().End;
			}
			else if (node.NodeType == NodeType.FieldSeparator)
				textWriter.Write(node.GetText());
		}
		#endregion 

		public static bool IsSupported(string filename, Capabilities capabilities = Capabilities.None) => WordAsposeExtensions.IsSupported(filename, capabilities);

		/// <summary>
		/// Maps the lowercase extension, dots trimmed, to a load format. HTML is left to
		/// auto-detection, text-like files load as plain text, and anything else returns null.
		/// </summary>
		static LoadFormat? getLoadFormat(string filename)
		{
			switch (Utils.GetLowercaseExtension(filename).Trim('.'))
			{
				case "docx": return LoadFormat.Docx;
				case "docm": return LoadFormat.Docm;
				case "doc": return LoadFormat.Doc;
				case "dot": return LoadFormat.Dot;
				case "dotm": return LoadFormat.Dotm;
				case "dotx": return LoadFormat.Dotx;
				case "odt": return LoadFormat.Odt;
				case "ott": return LoadFormat.Ott;
				case "rtf": return LoadFormat.Rtf;
				case "mht":
				case "mhtml": return LoadFormat.Mhtml;
				case "html":
				case "htm": return LoadFormat.Auto;
				case "txt":
				case "ini":
				case "log":
				case "xml": return LoadFormat.Text;
			}
			return null;
		}

		/// <summary>
		/// Built on the first call and reused on later calls.
		/// </summary>
		public IClassifier GetClassifier() => _classifier ?? (_classifier = new WordClassification(_document));

		public void RemoveMetadata()
		{
			_document.CustomDocumentProperties.Clear();
			_document.BuiltInDocumentProperties.Clear();
			// Beyond clearing both property sets, this flag asks Aspose to strip personal
			// information when the document is saved.
			_document.RemovePersonalInformation = true;
		}

		public void SaveAsPdf(Stream str, PageSize pageSize)
		{
			_document.Save(str, SaveFormat.Pdf);
		}


		readonly Document _document;
		readonly string _contentType;
		WordClassification _classifier;
		readonly MsipLabels _labels;
		const int MaxLevels = 2000;
		/// <summary>
		/// Kept so embedded documents can be opened with the same password.
		/// </summary>
		readonly string _password;
	}

	/// <summary>
	/// Allows only message-part references (mid:, cid:) and inline PNG, JPEG or GIF data, and only
	/// when images are permitted. Every other URI, and every URI when images are not permitted, is
	/// skipped.
	/// </summary>
	class WordResouceLoadingCallback : IResourceLoadingCallback
	{
		public WordResouceLoadingCallback(bool allowLocalImages) => _allowLocalImages = allowLocalImages;

		public ResourceLoadingAction ResourceLoading(ResourceLoadingArgs args)
		{
			string uri = args.Uri;
			if (_allowLocalImages)
			{
				if (uri.StartsWith("mid:", StringComparison.OrdinalIgnoreCase) ||
					uri.StartsWith("cid:", StringComparison.OrdinalIgnoreCase) ||
					uri.StartsWith("data:image/png", StringComparison.OrdinalIgnoreCase) ||
					uri.StartsWith("data:image/jpeg", StringComparison.OrdinalIgnoreCase) ||
					uri.StartsWith("data:image/gif", StringComparison.OrdinalIgnoreCase))
					return ResourceLoadingAction.Default;
			}
			return ResourceLoadingAction.Skip;
		}

		readonly bool _allowLocalImages;
	}
}

namespace Obrabex.Sdx.DocumentFormat.Extensions
{
	using ClassificationCore;
	using Aspose.Words.Properties;
	public static class DocumentFormatExtensions
	{
		/// <summary>
		/// A null classifier gives null; otherwise the stamp is rebuilt from the classifier's
		/// serialized string.
		/// </summary>
		public static IClassificationStamp GetStamp(this IClassifier classifer)
		{
			if (classifer == null)
				return null;
			return DeserializedStamp.FromSerializedString(classifer.GetSerializedStamp(GetStampOptions.None));
		}
		/// <summary>
		/// Any failure while serializing or parsing the stamp is turned into null.
		/// </summary>
		public static IClassificationStamp GetStampIgnoreExceptions(this IClassifier classifer)
		{
			try
			{
				return GetStamp(classifer);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// Updates existing header or footer properties or adds missing ones. A null text leaves
		/// the matching property unchanged.
		/// </summary>
		public static void SetBannerMetadata(this CustomDocumentProperties properties, ClassificationBanners style)
		{
			if (style.HeaderText != null)
			{
				if (properties["SW-CLASSIFY-HEADER"] != null)
					properties["SW-CLASSIFY-HEADER"].Value = style.HeaderText;
				else
					properties.Add("SW-CLASSIFY-HEADER", style.HeaderText);
			}
			if (style.FooterText != null)
			{
				if (properties["SW-CLASSIFY-FOOTER"] != null)
					properties["SW-CLASSIFY-FOOTER"].Value = style.FooterText;
				else
					properties.Add("SW-CLASSIFY-FOOTER", style.FooterText);
			}
		}
	}
}
