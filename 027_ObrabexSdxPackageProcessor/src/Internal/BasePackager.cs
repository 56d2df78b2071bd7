using System;
using System.IO;
using CommonServiceLocator;
using Obrabex.Common.Crypto;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SessionTasks;
using Obrabex.Sdx.Container;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.PackageProcessor.Internal
{
    /// <summary>
    /// This is a template class providing a seal-and-burn algorithm.  An
    /// event provides a means to abort a packaging operation.  Once a packager
    /// is used it may not be reused.
    /// </summary>
    public abstract class BasePackager : IPackager
    {
        /// <summary>
        /// Assigned from the constructor but never read here; the process steps resolve services
        /// through Locator instead, so Locator must be set before Process is called.
        /// </summary>
        private readonly IPackagerServices _packagerServices;
        
        /// <summary>
        /// Assigns/Returns the <see cref="IServiceLocator"/> to be used to instantiate local impementations.
        /// </summary>
        /// <remarks>
        /// This has to be a static property because the <see cref="MessagePackager">MessagePackager</see> constructor is
        /// used directly in the desktop/online client.  This prevents static injection since the constructor body is
        /// never executed.  By making it static, we ensure that the client
        /// </remarks>
        public static IServiceLocator Locator { get; set; }

        /// <summary>
        /// This holds the value specified by the InvokePostProcess property.
        /// </summary>
        private bool _invokePostProcess = true;

        /// <summary>
        /// Protected default constructor. For internal use only.
        /// </summary>
        protected BasePackager()
        {
        }

        /// <summary>
        /// Translates from the SDX.Client.MediaId object to the SDXParameters object used in SDX.Container.
        /// </summary>
        /// <param name="mediaId">The OPC MediaId to translate from.</param>
        /// <returns>An SDXParameters instance.</returns>
        private static SDXParameters mediaIdToSDXParameters(MediaId mediaId)
        {
            // Copies only the media GUID, organization and server name; any other MediaId data
            // does not reach the container parameters.
            return new SDXParameters { MediaId = mediaId.MediaGuid, OrganizationId = mediaId.OrganizationId.GetValueOrDefault(), ServerName = mediaId.ServerName };
        }

        /// <summary>
        /// Initializes a new instance of the BasePackager class with the
        /// specified package information and DEM configuration.
        /// </summary>
        /// <param name="packagerServices">Service methods.</param>
        /// <param name="demMechanism">DEM configuration.</param>
        /// <exception cref="ArgumentNullException">
        /// demMechanism is null.
        /// </exception>
        protected BasePackager(IPackagerServices packagerServices, DataExchangeMechanism demMechanism)
        {
            this._packagerServices = packagerServices;

            // The DEM is required because the key algorithm, upload flag and policy configuration
            // are all read from it during processing.
            this.DataExchangeMechanism = demMechanism ?? throw new ArgumentNullException("demMechanism");
        }

        /// <summary>
        /// Gets the attached DEM policy configuration.
        /// </summary>
        /// <value>
        /// DEM policy configuration.
        /// </value>
        public DataExchangeMechanism DataExchangeMechanism { get; private set; }

        /// <summary>
        /// Invokes the packaging process to "seal" the input files into a
        /// container.  Emits progress events.  This object may not be reused.
        /// </summary>
        /// <param name="packageInfo">Specifies configuration for package operation.</param>
        /// <param name="progress">Interface implementation to receive progress feedback.</param>
        /// <param name="session">A session context on which operations against the service will be made; this can be the CurrentSession (i.e., the session that is current to thread context) or it can be a session explicitly created for this even to allow the method to execute under different circumstances.</param>
        /// <exception cref="PackageException">
        /// There was a problem packaging the file set, such as a file that failed to be read.
        /// </exception>
        /// <exception cref="UnauthorizedAccessException">
        /// Access denied in an access or policy relayed operation.
        /// </exception>
        /// <exception cref="InvalidContainerFilenameException">
        /// The re-packaged file from the target container has an invalid file name.
        /// <remarks>
        /// Chaos exists in the legacy code with regard to this common "tools" static file support class.
        /// The whole implementation that does re-packaging needs to be moved to the
        /// Packager.MessagePackager_Implementation.ContainerWriter class and all those in this
        /// assembly and removed from the legacy EF.Core.Container.
        /// </remarks>
        /// </exception>
        public virtual void Process(IPackageInfo packageInfo, IPackagerProgress progress, IEsiSession session)
        {
            // Checked before any progress report so that a null package reports nothing at all.
            if (null == packageInfo)
            {
                throw new ArgumentNullException("packageInfo");
            }

            if (null != progress)
            {
                // Sent before any work starts; its return value is ignored, so cancellation cannot
                // take effect at this point.
                progress.UpdateProgress(PackageState.Initializing, null, null);
            }

            this.process(packageInfo, progress, session);
        }

        protected string GetTempContainerFilename(string label)
        {
            // Every temp container goes into one shared "switch" folder under the user temp path,
            // named only by its label, so two packages with the same label map to the same file.
            string tempDir = Path.Combine(Path.GetTempPath(), "switch");

            string containerFilename = Path.Combine(tempDir, label);

            return containerFilename;
        }

        /// <summary>
        /// Performs the processing logic for a packager.
        /// </summary>
        /// <param name="packageInfo">Specifies configuration for package operation.</param>
        /// <param name="progress">Interface implementation to receive progress feedback.</param>
        /// <param name="session">A session context on which operations against the service will be made; this can be the CurrentSession (i.e., the session that is current to thread context) or it can be a session explicitly created for this even to allow the method to execute under different circumstances.</param>
        /// <exception cref="UnauthorizedAccessException">
        /// The user is not allowed to send packages that match the specified DEM policy.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// One or more of the database registry settings used for packaging is invalid or was not specified.
        /// </exception>
        /// <exception cref="LoginException">
        /// The current user is not logged in.
        /// </exception>
        protected virtual void process(IPackageInfo packageInfo, IPackagerProgress progress, IEsiSession session) 
        { 
            // Pre-processing runs first so a derived class can fill in ContainerFile before
            // writeContainer uses it.
            this.preProcess(packageInfo, progress);

            // Get LOB objects.

            IPackagerServices packagerServices = Locator.GetInstance<IPackagerServices>();

            // Prepare the package info object.
            if (null == packageInfo.MediaId)
            {
                // A media id is requested only when the caller supplied none; a preset id is kept
                // and used for the key and container parameters.
                packageInfo.MediaId = packagerServices.GetMediaId();
            }

            // Write container.
            this.writeContainer(packageInfo, progress);

            // Invoke post processing.
            this.postProcess(packageInfo, progress, session);
        }

        ////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Writes a container to output file.
        /// </summary>
        /// <param name="packageInfo">Specifies configuration for package operation.</param>
        /// <param name="progress">Progress interface for file writing. May be null.</param>
        /// <exception cref="PackageException">A problem occurred during packaging.</exception>
        private void writeContainer(IPackageInfo packageInfo, IPackagerProgress progress)
        {
            // Declared outside the try so the finally block can still reach the stream if writing
            // throws.
            FileStream outStream = null;
            try
            {
                var encoder = new ContainerWriter();

                encoder.Progress += (sender, e) =>
                    {
                        if (progress != null)
                        {
                            // The handler's return value becomes the cancel flag, so a progress
                            // object returning true stops the container write.
                            e.Cancel = progress.UpdateProgress(PackageState.Writing, e.TotalBytes, e.DoneBytes);
                        }
                    };

                var mediaId = packageInfo.MediaId;
                var packagerServices = Locator.GetInstance<IPackagerServices>();

                // Set on the source container before copying, so the copy made by ContainerWriter
                // carries the same media parameters.
                packageInfo.Container.SDXParameters = mediaIdToSDXParameters(mediaId);

                // Only rooted paths get their folder created; a relative path relies on its folder
                // already existing under the current directory.
                if (Path.IsPathRooted(packageInfo.ContainerFile))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(packageInfo.ContainerFile));
                }

                // Create an instance of outputstream (FileStream) here
                var keyIdentifier = new KeyIdentifier(mediaId.MediaGuid);
                // The key is fetched by media GUID with the DEM's algorithm, and it stays open
                // until hashing and upload-part calculation are finished.
                using (Secret secret = packagerServices.GetEncryptionKey(keyIdentifier, this.DataExchangeMechanism.GetEncryptionAlgorithm()))
                {
                    // The file is created or overwritten; it is closed before hashing so the hash
                    // reads the complete file.
                    using (outStream = File.Create(packageInfo.ContainerFile))
                    {
                        encoder.Write(mediaId, packageInfo, outStream, secret);
                    }

                    // Hashing and upload parts are computed from the finished file, and Complete
                    // is reported only after they succeed.
                    packageInfo.CalculateHashAndUploadParts((t, d) =>
                    {
                        if (progress != null)
                            progress.UpdateProgress(PackageState.Hashing, t, d);
                    });
                    if (progress != null)
                        progress.UpdateProgress(PackageState.Complete, null, null);
                }
            }
            catch (Exception ex) 
            { 
                // Any failure, cancellation included, removes the partial container so no
                // half-written package is left behind.
                this.DeleteContainerFile(packageInfo.ContainerFile);

                // Cancellation is rethrown unchanged so callers can tell it apart from a write
                // failure.
                if (ex is OperationCanceledException) throw;
                if (ex is UnauthorizedAccessException || ex is IOException) 
                {
                    // For access and I/O errors the inner message is added to the text shown to
                    // the user; other errors keep it only in the inner exception.
                    throw new PackageException("There was a problem writing the Obrabex Switch package. " + ex.Message, ex);
                }
                throw new PackageException("There was a problem writing the Obrabex Switch package. ", ex);
            }
            finally 
            { 
                if (outStream != null) 
                { 
                    // The using block has usually disposed the stream already; closing and
                    // disposing again is harmless for a FileStream.
                    outStream.Close();
                    outStream.Dispose(); 
                }
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Invokes the post processing step, if InvokePostProcess is true.
        /// </summary>
        private void postProcess(IPackageInfo packageInfo, IPackagerProgress progress, IEsiSession session)
        {
            // When false, no registration or upload runs and only the container file is produced.
            if (this.InvokePostProcess)
            {
                this.onPostProcess(packageInfo, progress, session);
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Performs package pre-processing.
        /// </summary>
        /// <param name="info">Attachment data.</param>
        /// <param name="progress">Callback interface for progress updates.</param>
        protected virtual void preProcess(IPackageInfo info, IPackagerProgress progress) { }

        ////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Performs post-processing. For internal use only. Derived classes
        /// should implement this method to provide functionality to be
        /// performed after package is created.
        /// </summary>
        /// <param name="packageInfo">Specifies configuration for package operation.</param>
        /// <param name="progress">Interface implementation to receive progress feedback.</param>
        /// <param name="session">A session context on which operations against the service will be made; this can be the CurrentSession (i.e., the session that is current to thread context) or it can be a session explicitly created for this even to allow the method to execute under different circumstances.</param>
        /// <exception cref="LoginException">The user has not signed in yet.</exception>
        /// <exception cref="UnauthorizedAccessException">Duplicate is not allowed by policy.</exception>
        protected virtual void onPostProcess(IPackageInfo packageInfo, IPackagerProgress progress, IEsiSession session)
        {
            // The mediaset-upload flag decides whether per-file information is included in the
            // registration.
            var registration = new PackageRegistration(Locator.GetInstance<IPackagerServices>());
            registration.Register(packageInfo, this.DataExchangeMechanism.Configuration.IsMediasetUploadEnabled);
        }

        ////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// Deletes a path f the file exists.
        /// </summary>
        /// <param name="path">Path to a file to delete.</param>
        protected void DeleteContainerFile(string path)
        {
            try
            {
                // Null, empty or missing paths are ignored, and delete errors are swallowed so
                // cleanup never hides the original exception.
                if (!string.IsNullOrEmpty(path) && File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Gets or sets a value that indicates if BasePackager post processing should be invoked.
        /// </summary>
        /// <value>
        /// <b>true</b> if BasePackager post processing should be invoked; otherwise, We are not using both the base class and proxy. Bad things will happened.
        /// </value>
        public bool InvokePostProcess
        {
            get { return this._invokePostProcess; }
            set { this._invokePostProcess = value; }
        }

    }
}
