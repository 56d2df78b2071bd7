/*
 * Exception types for documents that cannot be opened or converted; the viewer throws
 * DocumentOpenException when a linked document is not found.
 */
using System;

namespace Obrabex.Applications.DocumentViewer
{
    public class DocumentOpenException : Exception
    {
        public DocumentOpenException(string message) : base(message) { }
    }

    public class DocumentConversionException : Exception
    {
        public DocumentConversionException(string message) : base(message) { }
        public DocumentConversionException(string message, Exception inner) : base(message, inner) { }
    }
}
