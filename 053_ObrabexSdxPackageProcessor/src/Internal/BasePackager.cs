/*
 * Builds a package in order: preProcess lets subclasses adjust the PackageInfo, writeContainer
 * encrypts the container into ContainerFile and hashes it, then onPostProcess runs if
 * InvokePostProcess is true, which it is by default. Subclasses override those steps or the whole
 * process. IPackagerServices is resolved from the static Locator, so Locator must be set before
 * Process is called. A failed write deletes the partly written file.
 */
using System;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using System.IO;
using Obrabex.Sdx.PackageProcessor.Diagnostics;
using Obrabex.Sdx.Container;
using Obrabex.Common.Diagnostics;
using CommonServiceLocator;
using Obrabex.Libraries.SessionManagement;

namespace Obrabex.Sdx.PackageProcessor.Internal {
	public abstract class BasePackager : IPackager {
		private readonly IPackagerServices _packagerServices;
		/// <summary>
		/// Shared by every packager instance; assigning it changes the services that all of them
		/// resolve.
		/// </summary>
		private static CommonServiceLocator.IServiceLocator _locator;
		public static CommonServiceLocator.IServiceLocator Locator { get => _locator; set => _locator = value; }

		private bool _invokePostProcess = true;

		protected BasePackager() { }

		private static SDXParameters mediaIdToSDXParameters(MediaId mediaId) {
			return new SDXParameters()
			{
				MediaId = mediaId.MediaGuid,
				OrganizationId = mediaId.OrganizationId,
				ServerName = mediaId.ServerName
			};
		}

		protected BasePackager(IPackagerServices packagerServices, DataExchangeMechanism demMechanism) {
			this._packagerServices = packagerServices;
			this.DataExchangeMechanism = demMechanism ?? throw new ArgumentNullException(nameof(demMechanism));
		}

		#region IPackager Members
		/// <summary>
		/// The null check and the Initializing report happen here, so overrides of process still
		/// get both.
		/// </summary>
		public virtual void Process(PackageInfo packageInfo, IPackagerProgress progress, IEsiSession session) {

			if (packageInfo == null) {
				throw new ArgumentNullException(nameof(packageInfo));
			}

			progress?.UpdateProgress(PackageState.Initializing, null, null);

			process(packageInfo, progress, session);
		}

		/// <summary>
		/// For label "report" this gives &lt;temp&gt;\switch\report; writeContainer creates the
		/// switch folder because this path is rooted.
		/// </summary>
		protected string GetTempContainerFilename(string label) {
			return Path.Combine(Path.Combine(Path.GetTempPath(), "switch"), label);
		}
		#endregion

		protected virtual void process(PackageInfo packageInfo, IPackagerProgress progress, IEsiSession session) {

			preProcess(packageInfo, progress);

			var packagerServices = Locator.GetInstance<IPackagerServices>();
			// A MediaId already set is kept; only a missing one is fetched, before writing needs
			// it.
			if (packageInfo.MediaId == null)
				packageInfo.MediaId = packagerServices.GetMediaId();

			writeContainer(packageInfo, progress);

			postProcess(packageInfo, progress, session);
		}

		private void writeContainer(PackageInfo packageInfo, IPackagerProgress progress) {

			FileStream outputStream = null;

			try {

				var cw = new ContainerWriter();

				cw.Progress += (o, a) => {
					if(progress != null) {
						// The caller's return value becomes the writer's cancel flag, so returning
						// true stops the write.
						a.Cancel = progress.UpdateProgress(PackageState.Writing, a.TotalBytes, a.DoneBytes);
					}
				};

				var mediaId = packageInfo.MediaId;

				var package_svcs = Locator.GetInstance<IPackagerServices>();
				
				packageInfo.Container.SDXParameters = mediaIdToSDXParameters(mediaId);
				
				if (Path.IsPathRooted(packageInfo.ContainerFile))
					Directory.CreateDirectory(Path.GetDirectoryName(packageInfo.ContainerFile));

				var keyId = new Obrabex.Libraries.SessionTasks.KeyIdentifier(mediaId.MediaGuid);
				// The key is looked up by the media GUID and disposed only after hashing
				// completes.
				using (var encryptionKey = package_svcs.GetEncryptionKey(keyId, DataExchangeMechanism.GetEncryptionAlgorithm())) {
					
					using (outputStream = File.Create(packageInfo.ContainerFile)) {
						cw.Write(mediaId, packageInfo, outputStream, encryptionKey);
					}

					//compute hash
					packageInfo.CalculateHashAndUploadParts((t, d) => {
						if (progress != null)
							progress.UpdateProgress(PackageState.Hashing, t, d);
					});

					if (progress != null)
						progress.UpdateProgress(PackageState.Complete, null, null);
				}
			
				return;
	   
			} catch (Exception e) {
				// Every failure removes the partial file first; cancellation is rethrown
				// unchanged, and other errors are wrapped, with IO and access errors adding their
				// message.
				DeleteContainerFile(packageInfo.ContainerFile);

				if (e is OperationCanceledException)
					throw;

				if (e is UnauthorizedAccessException || e is IOException) {
					throw new Exception("There was a problem writing the Obrabex Switch package. " + e.Message, e);
				}

				throw new Exception("There was a problem writing the Obrabex Switch package. ", e);

			} finally {
               
				if (outputStream != null) {
					outputStream.Close();
					outputStream.Dispose();
				}
			}
		}

		private void postProcess(PackageInfo packageInfo, IPackagerProgress progress, IEsiSession session) {
			
			if (this.InvokePostProcess) {
				onPostProcess(packageInfo, progress, session);
			}
		}

		protected virtual void preProcess(PackageInfo info, IPackagerProgress progress) { }
        
		/// <summary>
		/// Registers the package, passing the mediaset-upload flag as includeFileInfo, so file
		/// details are included only when that upload is enabled.
		/// </summary>
		protected virtual void onPostProcess(PackageInfo packageInfo, IPackagerProgress progress, IEsiSession session) {

			var registration = new PackageRegistration(Locator.GetInstance<IPackagerServices>());
			registration.Register(packageInfo, this.DataExchangeMechanism.Configuration.IsMediasetUploadEnabled);
		}

		/// <summary>
		/// Cleanup never throws: an empty path or a missing file is ignored, and delete errors are
		/// swallowed so they cannot replace the original exception.
		/// </summary>
		protected void DeleteContainerFile(string path) {
			try {
				if (! string.IsNullOrEmpty(path) && File.Exists(path))
					File.Delete(path);

			} catch (Exception) {
				// swallow exception
			}
		}
		public DataExchangeMechanism DataExchangeMechanism {
			get;
			private set;
		}

		public bool InvokePostProcess {
			get {
				return _invokePostProcess;
			}
			set {
				_invokePostProcess = value;
			}
		}
	}
}
