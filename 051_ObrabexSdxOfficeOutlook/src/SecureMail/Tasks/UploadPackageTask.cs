namespace Obrabex.Sdx.Office.Outlook.SecureMail.Tasks
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using CommonServiceLocator;
    using Obrabex.Libraries.TaskManager;
    using Obrabex.Libraries.Transfers;
    using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
    using Obrabex.Sdx.PackageProcessor;

    /// <summary>
    /// Uploads a written package (UploadInfo) through the connection for its upload location, then
    /// registers its MediaInfo with the server (the packagers leave an upload unregistered).
    /// </summary>
    public abstract class UploadPackageTask : BaseTask, ITransferProgress
    {
        protected UploadPackageTask(Guid id) : base(id)
        {
        }

        [XmlElement("mediaInfo")]
        public MediaInfo MediaInfo { get; set; }

        [XmlElement("uploadInfo")]
        public PackageUploadInfo UploadInfo { get; set; }

        [XmlAttribute("isLftStorage")]
        public bool IsLftStorage { get; set; }

        [XmlAttribute("additionalFilesPath")]
        public string AdditionalFilesPath { get; set; }

        /// <summary>A progress message with no known percentage.</summary>
        protected void SetProgress(string message) => SetProgress(message, null);

        protected override void OnRun()
        {
            if (UploadInfo == null)
            {
                return;
            }

            var connection = ServiceLocator.Current.GetInstance<IConnectionFactory>().Create(UploadInfo.Location);
            SetProgress("TaskStatusUploading", 0);
            connection.Upload(new TransferInfo
            {
                SourceFile = UploadInfo.ContainerFile,
                DestinationName = DestinationName()
            }, this);
            if (State == TaskState.Stopped || State == TaskState.Cancelled)
            {
                throw new OperationCanceledException();
            }

            ServiceLocator.Current.GetInstance<IPackagerServices>().Register(MediaInfo.Id, MediaInfo);
        }

        /// <summary>
        /// The package's name at the location: the one its download link ends in (the location's
        /// PackageFilenameTemplate, expanded when the link was made), else the container's own name.
        /// </summary>
        private string DestinationName()
        {
            var url = MediaInfo?.Properties?.DownloadUrl;
            return string.IsNullOrEmpty(url)
                ? Path.GetFileName(UploadInfo.ContainerFile)
                : Uri.UnescapeDataString(url.Substring(url.LastIndexOfAny(new[] { '/', '=', '?', '&' }) + 1));
        }

        public bool ShouldCancel(State currentState, long totalSize, long done, long startOffset, int partIndex)
        {
            SetProgress("TaskStatusUploading", totalSize > 0 ? (double)done / totalSize : 0);
            return State == TaskState.Stopped || State == TaskState.Cancelled;
        }

        protected override bool canPause()
        {
            return true;
        }

        protected override string getTaskType()
        {
            return TaskTypes.Upload;
        }
    }
}
