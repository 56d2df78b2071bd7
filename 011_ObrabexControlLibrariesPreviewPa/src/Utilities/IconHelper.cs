using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Obrabex.ControlLibraries.PreviewPane.Utilities
{
    /// <summary>
    /// Shell file type names and icons by file name (SHGetFileInfo with USEFILEATTRIBUTES, so the file
    /// need not exist). Windows only.
    /// </summary>
    public static class IconHelper
    {
        private const int MaxPath = 260;
        private const int NameSize = 80;
        private const uint ShgfiIcon = 0x000000100;
        private const uint ShgfiUsefileattributes = 0x000000010;
        private const uint ShgfiLinkoverlay = 0x000008000;
        private const uint ShgfiSmallicon = 0x000000001;
        private const uint ShgfiTypename = 0x000000400;
        private const uint FileAttributeNormal = 0x00000080;

        public enum IconSize
        {
            Large = 0,
            Small = 1,
        }

        [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref Shfileinfo psfi, uint cbFileInfo, uint uFlags);

        [DllImport("gdi32.dll", ExactSpelling = true)]
        private static extern bool DeleteObject(IntPtr hObject);

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        private static extern int DestroyIcon(IntPtr hIcon);

        public static Icon GetFileIcon(this string name, IconSize size, bool linkOverlay = false)
        {
            name = name ?? "";
            // The last 256 characters keep the extension, which decides the icon, within the buffer limit.
            if (name.Length > 256)
            {
                name = name.Substring(name.Length - 256, 256);
            }

            var shfileinfo = new Shfileinfo();
            var flags = ShgfiIcon | ShgfiUsefileattributes;
            if (linkOverlay)
            {
                flags |= ShgfiLinkoverlay;
            }
            if (size == IconSize.Small)
            {
                flags |= ShgfiSmallicon;
            }

            SHGetFileInfo(name, FileAttributeNormal, ref shfileinfo, (uint)Marshal.SizeOf(shfileinfo), flags);

            // A clone lets the shell's handle be destroyed at once.
            var icon = (Icon)Icon.FromHandle(shfileinfo.IconPointer).Clone();
            DestroyIcon(shfileinfo.IconPointer);
            return icon;
        }

        /// <summary>Empty for empty or overlong names, without calling the shell.</summary>
        public static string GetFileType(this string name)
        {
            if (string.IsNullOrEmpty(name) || name.Length > 256)
            {
                return string.Empty;
            }

            var shfileinfo = new Shfileinfo();
            SHGetFileInfo(name, FileAttributeNormal, ref shfileinfo, (uint)Marshal.SizeOf(shfileinfo), ShgfiUsefileattributes | ShgfiTypename);
            return shfileinfo.TypeName;
        }

        /// <summary>A frozen copy of the bitmap; the GDI handle is deleted again so none leaks.</summary>
        public static BitmapSource ToBitmapSource(this Bitmap bitmap)
        {
            var hBitmap = bitmap.GetHbitmap();
            try
            {
                var bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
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

        // Field order and string sizes match the native SHFILEINFO layout.
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct Shfileinfo
        {
            public IntPtr IconPointer;
#pragma warning disable 169, 649
            private readonly int IconIndex;
            private readonly uint Attributes;
#pragma warning restore 169, 649

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)]
            public string DisplayName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = NameSize)]
            public string TypeName;
        }
    }
}
