/*
 * Stamps BurningUtc with the current UTC time, refreshes the contents, then registers the
 * resulting media info under the package's MediaId; a null PackageInfo throws.
 */
using System;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.PackageProcessor.Internal {
	class PackageRegistration {
		private readonly IPackagerServices _packagerServices;

		public PackageRegistration(IPackagerServices packageServices) {
			this._packagerServices = packageServices;
		}

		public void Register(PackageInfo info, bool includeFileInfo) {
			if (info == null) {
				throw new ArgumentNullException(nameof(info));
			}

			info.Properties.BurningUtc = DateTime.UtcNow;

			info.UpdateContents(includeFileInfo);

			var mediaInfo = info.GetMediaInfo();

			_packagerServices.Register(info.MediaId, mediaInfo);
		}
	}
}
