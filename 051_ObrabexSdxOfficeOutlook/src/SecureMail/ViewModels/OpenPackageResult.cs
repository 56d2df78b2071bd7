/*
 * Holds the reader, open context, stream and source details of an opened package.
 */
using System.IO;
using Obrabex.Sdx.PackageProcessor;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.ViewModels
{
    internal sealed class OpenPackageResult
    {
        public IContainerReader Reader { get; set; }
        public OpenPackageContext OpenContext { get; set; }
        public string ContainerFile { get; set; }
        public Stream ContainerStream { get; set; }

        /// <summary>
        /// Only drops the reader and context references without disposing them;
        /// OutlookPreviewModel.Cancel disposes the context and stream before calling it.
        /// </summary>
        public void Close()
        {
            Reader = null;
            OpenContext = null;
        }
        
        public bool IsCloudPackage { get; set; }
        
        public string EntryId { get; set; }
        
        public string LftLink { get; set; }
    }
}
