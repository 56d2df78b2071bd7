using System;

namespace Obrabex.Sdx.PackageProcessor.Internal
{
    /// <summary>
    /// This class is used to register a media package with the registry.
    /// </summary>
    internal class PackageRegistration
    {
        /// <summary>
        /// This contains the dependency on the server services.
        /// </summary>
        private readonly IPackagerServices _packagerServices;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageRegistration"/> class.
        /// </summary>
        /// <param name="packageServices">Dependency that gives access to the media package services.</param>
        public PackageRegistration(IPackagerServices packageServices)
        {
            this._packagerServices = packageServices;
        }

        /// <summary>
        /// Registers the package by calling the server's register service.
        /// </summary>
        /// <param name="info">Package to register.</param>
        /// <param name="includeFileInfo">Whether to include filename metric tracking.</param>
        /// <exception cref="ArgumentNullException">The info parameter must not be null.</exception>
        public void Register(IPackageInfo info, bool includeFileInfo)
        {
            if (null == info)
            {
                throw new ArgumentNullException("info");
            }

            // The burning time is stamped at registration time, not when the container was
            // written.
            info.Properties.BurningUtc = DateTime.UtcNow; // use the registration date/time
            // The contents must be refreshed before GetMediaInfo so that the registered info
            // matches the package.
            info.UpdateContents(includeFileInfo);
            var mediaInfo = info.GetMediaInfo();

            this._packagerServices.Register(info.MediaId, mediaInfo);
        }
    }
}
