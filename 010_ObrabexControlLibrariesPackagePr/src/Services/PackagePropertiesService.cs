/*
 * Implements the package properties service by forwarding to three injected session requirements.
 * It also holds FileDetailsResolver, which asks the Windows shell for a file's icon and type name.
 * PopulatePropertiesTabModel builds with a new PropertiesModelBuilder per call, so no model state
 * is shared between calls. PopulateFileModels reads the contents blob into a caller-supplied
 * container and maps its file entries to FileModel. The shell lookups pass FILE_ATTRIBUTE_NORMAL
 * with SHGFI_USEFILEATTRIBUTES, so they work from the name and extension alone. The icon path
 * converts the GDI icon into a frozen WPF BitmapSource and releases the native handles it creates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Obrabex.ControlLibraries.PackageProperties.Builders;
using Obrabex.ControlLibraries.PackageProperties.Models;
using Obrabex.ControlLibraries.PackageProperties.Models.PropertiesTab;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;

namespace Obrabex.ControlLibraries.PackageProperties.Services
{
    internal sealed class PackagePropertiesService : IPackagePropertiesService
    {
        private readonly IRequireMediaInformation _requireMediaInformation;
        private readonly IRequireUpdateProperties _requireUpdateProperties;
        private readonly IRequireClassificationPolicy _requireClassificationPolicy;

        public PackagePropertiesService(
            IRequireMediaInformation requireMediaInformation,
            IRequireUpdateProperties requireUpdateProperties,
            IRequireClassificationPolicy requireClassificationPolicy
        )
        {
            _requireMediaInformation = requireMediaInformation;
            _requireUpdateProperties = requireUpdateProperties;
            _requireClassificationPolicy = requireClassificationPolicy;
        }

        public PropertiesTabModel PopulatePropertiesTabModel(MediaInfo mediaInfo)
        {
            // A null media info gives a null model. A null policy instead gives an empty model
            // from the builder.
            if (mediaInfo == null)
            {
                return null;
            }
            
            // The classification policy is fetched again on every call.
            return PropertiesModelBuilder.Create().Build(mediaInfo, _requireClassificationPolicy.ProvideClassificationPolicy());
        }

        public IEnumerable<FileModel> PopulateFileModels(MediaInfo mediaInfo, IContainer container)
        {
            // A missing media info, contents or file blob gives an empty list instead of reading
            // the container.
            if (mediaInfo?.Contents?.FileInfo == null)
            {
                return new List<FileModel>();
            }

            using (var stream = new MemoryStream(mediaInfo.Contents.FileInfo))
            {
                // Loads the caller's container in place, so its previous contents are replaced by
                // this package's.
                container.Read(stream);
                // The name filter runs on every entry before OfType keeps file nodes, and it drops
                // "messagebody.eml" in any letter case. A missing uncompressed length becomes 0.
                // The query is lazy and runs each time the result is enumerated.
                return container.Root.Entries
                    .Where(x => x.Name.ToLowerInvariant() != "messagebody.eml")
                    .OfType<IFileNode>()
                    .Select(x => new FileModel(x.Name, x.LengthUncompressed ?? 0, x.ModificationTimeUtc));
            }
        }

        public MediaInfo ProvideMediaInfo(MediaId packageId)
        {
            // Requests only the Contents component, which PopulateFileModels later reads.
            return _requireMediaInformation.ProvideMediaInfo(packageId, MediaInfoComponents.Contents);
        }

        public void UpdatePackageProperties(UpdateMediaPropertiesModel updateMediaProperties)
        {
            // Passes the model's media id and built properties through unchanged.
            _requireUpdateProperties.UpdateProperties(updateMediaProperties.MediaId, updateMediaProperties.MediaProperties);
        }
    }

    /// <summary>
    /// Windows shell and GDI helpers that resolve a file name to an icon or type name.
    /// </summary>
    internal static class FileDetailsResolver
    {
        /// <summary>
        /// MaxPath and NameSize are the fixed character lengths of SHFILEINFO's display name and
        /// type name buffers. The struct marshalling below depends on them.
        /// </summary>
        private const int MaxPath = 260;
        private const int NameSize = 80;
        private const uint ShgfiIcon = 0x000000100;
        private const uint ShgfiUsefileattributes = 0x000000010;
        private const uint ShgfiLinkoverlay = 0x000008000;
        private const uint ShgfiLargeicon = 0x000000000;
        private const uint ShgfiSmallicon = 0x000000001;
        private const uint ShgfiTypename = 0x000000400;
        private const uint FileAttributeNormal = 0x00000080;

        /// <summary>
        /// CharSet.Auto picks the Unicode entry point on current Windows, so the struct strings are
        /// marshalled as UTF-16.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref Shfileinfo psfi, uint cbFileInfo, uint uFlags);

        /// <summary>
        /// Delete a GDI handle object
        /// </summary>
        /// <param name="hObject">The handle to a GDI object.</param>
        /// <returns>
        /// If the function succeeds, the return value is nonzero.
        /// If the specified handle is not valid or is currently selected into a DC, the
        /// return value is zero.
        /// </returns>
        [DllImport("gdi32.dll", ExactSpelling = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern int DestroyIcon(
            IntPtr hIcon
        );

        /// <summary>
        /// Extract an icon associated with a given file.
        /// </summary>
        /// <param name="name">The file name for which the icon is required</param>
        /// <param name="size">The size of the icon</param>
        /// <param name="linkOverlay">Whether to include link overlay on the icon</param>
        /// <returns>The icon representing the file</returns>
        private static Icon GetFileIcon(string name, IconSize size = IconSize.Large, bool linkOverlay = false)
        {
            // Avoid an ArguementException
            if (name == null)
            {
                name = "";
            }
            // Names over 256 characters keep their last 256, which keeps the extension that the
            // shell uses. For example, a 300-character name keeps characters 44 to 299.
            if (name.Length > 256)
            {
                name = name.Substring(name.Length - 256, 256);
            }

            var shfileinfo = new Shfileinfo();
            // The flag bits do not overlap, so += works as a bitwise OR. Large adds 0, so it is
            // the default when Small is not set.
            var flags = ShgfiIcon | ShgfiUsefileattributes;
            if (linkOverlay)
            {
                flags += ShgfiLinkoverlay;
            }

            /* Check the size specified for return. */
            if (IconSize.Small == size)
            {
                flags += ShgfiSmallicon;
            }
            else
            {
                flags += ShgfiLargeicon;
            }

            // The return value is not checked, and the handle is read from the struct afterwards.
            SHGetFileInfo(name, FileAttributeNormal, ref shfileinfo, (uint)Marshal.SizeOf(shfileinfo), flags);

            // Copy (clone) the returned icon to a new object, thus allowing us to clean-up properly
            var icon = (Icon)Icon.FromHandle(shfileinfo.IconPointer).Clone();
            // The clone keeps its own copy, so the shell's icon handle can be destroyed here.
            DestroyIcon(shfileinfo.IconPointer);
            return icon;
        }

        private static BitmapSource BitmapSourceFromBitmap(Bitmap bitmap)
        {
            // GetHbitmap creates a GDI bitmap that the caller must delete. The finally block
            // deletes it even when conversion throws.
            var hBitmap = bitmap.GetHbitmap();
            
            try
            {
                var bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

                // A frozen BitmapSource is read-only and can be used from threads other than the
                // one that created it.
                if (bitmapSource.CanFreeze)
                {
                    bitmapSource.Freeze();
                }

                return bitmapSource;
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }

        public static BitmapSource ToBitmapSource(this Bitmap bitmap)
        {
            return BitmapSourceFromBitmap(bitmap);
        }

        public static string FileTypeFromName(string path)
        {
            // Null, empty or over-256-character paths give an empty string, whereas GetFileIcon
            // truncates long names instead.
            if (string.IsNullOrEmpty(path) || path.Length > 256)
            {
                return string.Empty;
            }

            var shfileinfo = new Shfileinfo();
            const Int32 Flags = (Int32)(ShgfiUsefileattributes | ShgfiTypename);
            // The result is the shell's description of the file type, cut to at most 80 characters
            // by the marshalled buffer.
            SHGetFileInfo(path, FileAttributeNormal, ref shfileinfo, (UInt32)Marshal.SizeOf(shfileinfo), Flags);
            return shfileinfo.TypeName;
        }

        public enum IconSize
        {
            /// <summary>
            /// Specify large icon - 32 pixels by 32 pixels.
            /// </summary>
            Large = 0,

            /// <summary>
            /// Specify small icon - 16 pixels by 16 pixels,
            /// </summary>
            Small = 1,
        }

        /// <summary>
        /// Get an icon for a given filename
        /// </summary>
        /// <param name="fileName">filename</param>
        /// <param name="size">large or small</param>
        /// <returns>Icon</returns>
        public static BitmapSource IconFromName(string fileName, IconSize size = IconSize.Large)
        {
            // Goes from the shell icon to a GDI+ bitmap and then to a frozen WPF BitmapSource.
            return GetFileIcon(fileName, size).ToBitmap().ToBitmapSource();
        }

        /// <summary>
        /// Field order and sizes must match the native SHFILEINFO layout. IconIndex and Attributes
        /// are never read, but they keep DisplayName and TypeName at the right offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct Shfileinfo
        {
            public IntPtr IconPointer; // handle to icon
#pragma warning disable 649
            private readonly int IconIndex;
            private readonly uint Attributes;     // file attributes
#pragma warning restore 649            

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)]
            public string DisplayName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)]
            public string TypeName; // file type name
        }
    }
}
