using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Obrabex.Sdx.ClassificationCore;

namespace Obrabex.Sdx.DocumentFormat;

/// <summary>
/// Specifies the capabilities of the document format for a specific file.
/// </summary>
[Flags]
public enum Capabilities : int
{
    /// <summary>
    /// The document format supports no additional capabilities.
    /// </summary>
    None = 0x0,

    /// <summary>
    ///  The document format supports classification (apply and remove stamps and banners).
    /// </summary>
    Classification = 0x1,
}

/// <summary>
/// An interface that represents an abstraction over the underlying document api.
/// </summary>
public interface IDocumentFormat : IDisposable
{
    /// <summary>
    /// Returns the mime type of the encapsulated document.
    /// </summary>
    string ContentType { get; }

    /// <summary>
    /// Returns all key-value pairs that act as the documents metadata. 
    /// </summary>
    /// <returns>The documents metadata.</returns>
    IEnumerable<KeyValuePair<string, string>> GetMetadata();

    /// <summary>
    /// Extract all visible text from a document.
    /// </summary>
    /// <param name="textWriter"><see cref="TextWriter"/> to write the extracted text to. </param>
    /// <param name="options">Further options for the text extraction.</param>
    /// <param name="cancellation">Interrupt this task.</param>
    void Extract(TextWriter textWriter, TextExtractionOptions? options, CancellationToken cancellation);

    /// <summary>
    /// Gets an <see cref="IClassifier" /> that can be used to apply and remove Classification stamps and banners.
    /// </summary>
    /// <returns>An <see cref="IClassifier" />.</returns>
    IClassifier GetClassifier();

    /// <summary>
    /// Removes any document metadata that is not required for sending over SDX.
    /// Any sensitive metadata (eg GPS location, authorship) is removed first.
    /// Any metadata added by SDX is removed last.
    /// </summary>
    void RemoveMetadata();

    /// <summary>
    /// Provides a standard API for saving the current document to PDF.
    /// </summary>
    /// <param name="str">The destination stream.</param>
    /// <param name="pageSize">The page size of the resulting PDF.</param>
    void SaveAsPdf(Stream str, PageSize pageSize);
}

/// <summary>
/// An interface for applying and removing stamps and banners on a document.
/// </summary>
public interface IClassifier
{
    /// <summary>
    /// Gets any SDX classification string on the current document.
    /// </summary>
    /// <param name="options">Additional options for getting the stamp.</param>
    /// <returns>A serialized <see cref="ClassificationStamp"/> or <c>null</c> if no stamp is found.</returns>
    string? GetSerializedStamp(GetStampOptions options = GetStampOptions.None);

    /// <summary>
    /// Sets header / footer / watermark banners on the underlying document.
    /// </summary>
    /// <param name="banners">The banners to set.</param>
    /// <param name="cancel">Allows the job to be cancelled.</param>
    void SetBanners(ClassificationBanners? banners, CancellationToken cancel = default);
        
    /// <summary>
    /// Sets SDX stamps on the underlying document.
    /// </summary>
    /// <param name="stamp">A serialized string or an <see cref="IClassificationStamp"/> that will be embedded in the document.</param>
    /// <param name="options">Additional options for setting the stamp.</param>
    void SetStamp(IClassificationStamp? stamp, SetStampOptions options = SetStampOptions.None);

    /// <summary>
    /// Allows the underlying document to be saved in the same format to a specified seekable stream.
    /// </summary>
    /// <param name="filename">Used to inform the format of output.</param>
    /// <param name="destinationStream">Where the file should be saved in.</param>
    void Save(string filename, Stream destinationStream);
}

/// <summary>
/// An interface which defines a API to append text to a document.
/// </summary>
public interface IDebugEditText
{
    /// <summary>
    /// Appends text to a document at its end.
    /// </summary>
    /// <param name="text">Text to append.</param>
    void AppendText(string text);
}

/// <summary>
/// Additional options for getting a stamp.
/// </summary>
[Flags]
public enum GetStampOptions
{
    /// <summary>
    /// Default: no additional options.
    /// </summary>
    None = 0x0,

    /// <summary>
    /// Instructs the stamp extraction routine to return a stamp if it finds any, using a faster method.
    /// </summary>
    Fast = 0x1,

    /// <summary>
    /// Read the stamp from the document properties only.
    /// </summary>
    PropertiesOnly = 0x2,
}

/// <summary>
/// The paper size of a document.
/// </summary>
public enum PageSize
{
    /// <summary>
    /// Represents an  A4 size.
    /// </summary>
    A4 = 0,

    /// <summary>
    /// Represents a Letter (use for US documents).
    /// </summary>
    Letter = 1,

    /// <summary>
    /// Represents a Legal size.
    /// </summary>
    Legal = 2
}

/// <summary>
/// Provides additional options for setting a stamp.
/// </summary>
[Flags]
public enum SetStampOptions
{
    /// <summary>
    /// Default, no additional options.
    /// </summary>
    None = 0,

    /// <summary>
    /// Add legacy metadata too, for older readers of the document.
    /// </summary>
    LegacyCompat = 0x1
}

/// <summary>
/// Flags may be combined; None means no extra permissions while loading.
/// </summary>
[Flags]
public enum ConvertLoadOptions
{
    None = 0x0,

    /// <summary>
    /// When converting to a pdf (say), allow the use of embedded images. This can improve conversion speed
    /// but may introduce security concerns.
    /// </summary>
    AllowImages = 0x1,

    /// <summary>
    /// Read the metadata of embedded images too.
    /// </summary>
    ImageMetadata = 0x2,
}

/// <summary>
/// Thrown when a document cannot be opened with the password given.
/// </summary>
public class InvalidPasswordException : Exception
{
    public InvalidPasswordException(string message, Exception innerException) : base(message, innerException) { }
}
