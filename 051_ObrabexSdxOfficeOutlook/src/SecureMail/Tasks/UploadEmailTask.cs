/*
 * Builds a container file from an email's message body and attachments and, when the data exchange
 * mechanism is a server upload, hands that file to the base upload task. OnRun first checks
 * whether a container from an earlier run can be reused by comparing an MD5 of the file with the
 * stored ContainerHash. If it cannot, WriteContainer packs the files, records the hash and upload
 * parts, and OnRun then updates MediaInfo from the package result. A SHA1 of the container is also
 * stored when the security label asks for one. The packager calls UpdateProgress while writing,
 * and the value it returns carries the stop request that OnStop sets.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail.Tasks
{
    using System;
    using System.IO;
    using System.Linq;
    using Obrabex.Common.Crypto;
    using Obrabex.Libraries.SessionManagement;
    using Obrabex.Libraries.TaskManager;
    using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
    using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
    using Obrabex.Sdx.ClientServer.CSLib.Extensions;
    using Obrabex.Sdx.Container;
    using Obrabex.Sdx.PackageProcessor;

    using CommonServiceLocator;
    using System.Xml.Serialization;

    public class UploadEmailTask : UploadPackageTask, IPackagerProgress
    {
        /// <summary>
        /// Set by OnStop and returned from UpdateProgress, so a stop request reaches the packager
        /// on its next progress callback.
        /// </summary>
        private bool _cancelPending;

        /// <summary>
        /// These members are XML-serialized with the task, so a later run can find the container
        /// file, its hash and its upload parts again.
        /// </summary>
        [XmlAttribute("sha1Hash")]
        public byte[] ContainerSha1Hash { get; set; }

        [XmlAttribute("containerFile")]
        public string ContainerFile { get; set; }

        [XmlAttribute("containerHash")]
        public byte[] ContainerHash { get; set; }

        [XmlElement("uploadParts")]
        public UploadPart[] UploadParts { get; set; }

        public UploadEmailTask(Guid id) : base(id)
        {
        }

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor; this one passes Guid.Empty to
        /// the base.
        /// </summary>
        public UploadEmailTask() : base(Guid.Empty)
        {
        }

        public SourceFile[] SourceFiles { get; set; }

        public string MessageBodyFilename { get; set; }

        protected override void OnRun()
        {
            var session = CommonServiceLocator.ServiceLocator.Current.GetInstance<IEsiSession>();
            var packagingServices = CommonServiceLocator.ServiceLocator.Current.GetInstance<IPackagerServices>();
            var demPolicy = session.Policies().GetDemPolicy();

            // Picks the mechanism whose Id matches MediaInfo.DEMId; the lines after this read its
            // Type and Configuration directly.
            var demMechanism = demPolicy.Mechanisms.FirstOrDefault(x => x.Id == MediaInfo.DEMId);

            try
            {
                // Packing is skipped when a matching container file is already on disk, so a rerun
                // goes straight to the upload.
                if (!IsContainerCreated())
                {
                    PackageInfo packageInfo = WriteContainer(demMechanism, session, packagingServices);

                    packageInfo.Contents.MediaLabel = MediaInfo.Contents.MediaLabel;
                    DEMText securityLabel = demPolicy.GetDEMText(demMechanism, MediaInfo.Properties.SecurityLabelId);
                    if (securityLabel.ContainsSHA1Guid)
                    {
                        HashInfo hashInfo = null;
                        // An existing Sha1 entry from the package is reused only when the label
                        // also sets IsAddBccInCustomerDomain; otherwise the hash is computed from
                        // the container file.
                        if (packageInfo.Contents.HashInfo != null && securityLabel.IsAddBccInCustomerDomain)
                        {
                            hashInfo = packageInfo.Contents.HashInfo.FirstOrDefault(x => x.Algorithm == DEMHashAlgorithms.Sha1);
                        }
                        if (hashInfo == null)
                        {
                            var localContents = new MediaContents();

                            using (var fs = File.OpenRead(packageInfo.ContainerFile))
                            {
                                localContents.CalculateHashes(securityLabel.AddBcc, fs, DEMHashAlgorithms.Sha1, (x) =>
                                {
                                    // The value passed to the callback is divided by the file
                                    // length; for example, 30 with a length of 120 gives 0.25.
                                    SetProgress("TaskStatusFinalizing", x / (double)fs.Length);
                                });
                            }

                            // Only the first entry is taken, which is the one computed for Sha1
                            // just above.
                            hashInfo = localContents.HashInfo[0];
                        }
                        if (hashInfo != null)
                        {
                            ContainerSha1Hash = hashInfo.Value;
                        }
                    }
                    // MediaInfo takes its id, contents and mechanism from the package, so later
                    // steps and the serialized task see the new values.
                    MediaInfo.Id = packageInfo.MediaId;
                    MediaInfo.Contents = packageInfo.Contents;
                    MediaInfo.DEMType = demMechanism.Type;
                    MediaInfo.DEMId = demMechanism.Id;
                }

                // For any other mechanism type the run ends here with only the container written;
                // no completion progress is set and CleanUp is not called.
                if (demMechanism.Type == DEMType.ServerUpload)
                {
                    var config = demMechanism.Configuration as ServerUpload_DEMConfiguration;
                    // Without a ServerUpload configuration, base.OnRun is skipped, but the task
                    // still reports the upload as complete.
                    if (config != null)
                    {
                        UploadInfo = new PackageUploadInfo
                        {
                            ContainerFile = ContainerFile,
                            DataExchangeMechanism = demMechanism,
                            Location = config.UploadLocation,
                            Parts = UploadParts
                        };
                        base.OnRun();
                    }
                    SetProgress("TaskStatusUploadComplete", 1);
                    // CleanUp deletes the container file only if the task ended in the Stopped or
                    // Crashed state.
                    CleanUp();
                }
            }
            catch (OperationCanceledException)
            {
                // A cancel that arrives while the task is not in the Stopped state leaves the
                // container file on disk.
                if (State == TaskState.Stopped)
                {
                    cleanup();
                }
            }
        }

        protected override void OnStop()
        {
            _cancelPending = true;
            base.OnStop();
        }

        /// <summary>
        /// Deletes the container file if one is named and exists, and ignores any failure.
        /// </summary>
        private void cleanup()
        {
            if (!string.IsNullOrEmpty(ContainerFile) && File.Exists(ContainerFile))
            {
                try
                {
                    File.Delete(ContainerFile);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Any exception while opening or hashing the file counts as no container, which makes
        /// OnRun build a new one.
        /// </summary>
        bool IsContainerCreated()
        {
            try
            {
                return ContainerHash != null && !string.IsNullOrEmpty(ContainerFile) && File.Exists(ContainerFile) &&
                       getContainerHash().SequenceEqual(ContainerHash);
            }
            catch
            {
                return false;
            }
        }

        byte[] getContainerHash()
        {
            using (var fs = File.OpenRead(ContainerFile))
            {
                return CryptoFactory.CreateMD5().ComputeHash(fs);
            }
        }

        PackageInfo WriteContainer(DataExchangeMechanism demMechanism, IEsiSession session, IPackagerServices packagingServices)
        {
            // ContainerFile is set before packing so that the path goes into the package info and
            // later into UploadInfo.
            ContainerFile = GetContainerFilename(session);
            var packager = PackagerFactory.Create(packagingServices, demMechanism, session);
            packager.InvokePostProcess = false;
            var container = CreateContainer(demMechanism, ShouldEncryptMessageBody(demMechanism));
            container.MediaLabel = MediaInfo.Contents.MediaLabel;
            container.Root.Name = MediaInfo.Contents.MediaLabel;

            // Large-file storage containers use SHA-512 hashing, no compression and AES-256 in OFB
            // mode, for both the header and the default contents.
            if (IsLftStorage)
            {
                AlgorithmId storageAlgorithm = new AlgorithmId(HashAlgorithmId.Sha512, CompressionAlgorithmId.Uncompressed, EncryptionAlgorithmId.Aes256Ofb);
                container.HeaderProtectionAlgorithm = storageAlgorithm;
                container.DefaultContentsAlgorithm = storageAlgorithm;
            }

            var packageInfo = new PackageInfo(container, MediaInfo.Properties, session.ApplicationRequirements.RequireUserAccountInfo())
            {
                ContainerFile = ContainerFile,
                DataExchangeMechanism = demMechanism,
                MediaId = MediaInfo.Id
            };
            packager.Process(packageInfo, this, session);
            packageInfo.UpdateContents(demMechanism.Configuration.IsMediasetUploadEnabled);

            // The hash is taken after Process has written the file, and it is the value
            // IsContainerCreated compares against on a later run.
            ContainerHash = getContainerHash();
            UploadParts = packageInfo.UploadParts;
            // Raises the task-changed event once ContainerFile, ContainerHash and UploadParts have
            // all been set.
            OnTaskChanged(EventArgs.Empty);
            return packageInfo;
        }

        public bool UpdateProgress(PackageState state, long? total, long? done)
        {
            switch (state)
            {
                case PackageState.Initializing:
                    SetProgress("TaskStatusWritingInitializing");
                    break;
                case PackageState.Container:
                    // The fraction is done divided by total, or 0 when total is missing or zero;
                    // for example, 50 of 200 gives 0.25.
                    var fraction = (total ?? 0) > 0 ? ((double)(done ?? 0) / (total ?? 0)) : 0;
                    SetProgress("TaskStatusWritingContainer", fraction);
                    break;
                default:
                    SetProgress("TaskStatusFinalizing", 1);
                    break;
            }

            // Tells the packager whether OnStop has been called.
            return _cancelPending;
        }

        private bool ShouldEncryptMessageBody(DataExchangeMechanism dem)
        {
            // True only for a server upload that is not large-file storage and whose configuration
            // sets EncryptCompleteMessage.
            return !IsLftStorage && dem.Type == DEMType.ServerUpload && (dem.Configuration as ServerUpload_DEMConfiguration).EncryptCompleteMessage;
        }

        IContainer CreateContainer(DataExchangeMechanism demMechanism, bool includeMessageBody)
        {
            IContainer container = ContainerFactory.Create();
            container.InfoProvider = new FileSystemInfoProvider();

            // The message body goes in first, as "MessageBody.eml", and only when a body file name
            // is set.
            if (includeMessageBody && !string.IsNullOrEmpty(MessageBodyFilename))
            {
                AddFileToContainer(container, new SourceFile { Name = "MessageBody.eml", SourceLocation = MessageBodyFilename }, demMechanism);
            }

            // A null SourceFiles array is treated as having no attachments.
            foreach (SourceFile file in SourceFiles ?? new SourceFile[0])
            {
                AddFileToContainer(container, file, demMechanism);
            }

            return container;
        }

        string GetContainerFilename(IEsiSession session)
        {
            var userInfo = session.Policies().UserAccountInfo;
            var filename = new System.Text.StringBuilder();

            // inclusion of username initials in file name
            filename.Append(CommonTools.ToInitials(userInfo));
            // The name is the initials, "-", six date digits and "-", followed by the Id's hash
            // code as eight hex digits; it sits in a "switch" folder under the temp path with a
            // ".switch" ending.
            filename.AppendFormat("-{0:yyMMdd}-", DateTime.Now);
            foreach (byte randomByte in BitConverter.GetBytes(Id.GetHashCode()))
            {
                filename.AppendFormat("{0:X2}", randomByte);
            }
            return Path.Combine(Path.GetTempPath(), "switch", filename + ".switch");
        }

        void AddFileToContainer(IContainer container, SourceFile file, DataExchangeMechanism demMechanism)
        {
            var fileInfo = new FileInfo(file.SourceLocation);
            var node = container.Root.CreateFile(file.Name, true);

            node.LengthUncompressed = fileInfo.Length;
            // The node's Extra bytes hold the details of the source file on disk.
            node.Extra = SourceFileInfo.Create(fileInfo.FullName).ToArray();
            AlgorithmId algorithms = container.DefaultContentsAlgorithm;
            // Compression is chosen per file from its name and length, while the other algorithm
            // parts come from the container's defaults.
            algorithms.CompressionId = demMechanism.GetCompressionAlgorithm(fileInfo.Name, fileInfo.Length);
            node.AddStream(null, fileInfo.FullName, algorithms);
        }

        void CleanUp()
        {
            if (State == TaskState.Stopped || State == TaskState.Crashed)
            {
                try
                {
                    if (File.Exists(ContainerFile))
                    {
                        File.Delete(ContainerFile);
                    }
                }
                catch (Exception)
                {
                    // Don't really care if the file exists, if we can delete it the better
                }
            }
        }
    }
}
