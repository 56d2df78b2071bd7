/*
 * Plain data holder pairing a document name with its numeric node id.
 */
using System;

namespace Obrabex.Applications.DocumentViewer
{
    internal class PdfDocument
    {
        public string Name { get; set; }
        public UInt32 NodeId { get; set; }
    }
}
