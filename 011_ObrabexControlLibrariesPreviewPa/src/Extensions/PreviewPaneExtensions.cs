using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Obrabex.ControlLibraries.PreviewPane.Extensions
{
    public static class PreviewPaneExtensions
    {
        /// <summary>Freezes the brush when it can be frozen, so it can be shared across threads.</summary>
        public static void FreezeBrush(this SolidColorBrush brush)
        {
            if (brush.CanFreeze)
            {
                brush.Freeze();
            }
        }

        /// <summary>Renders the drawing to a bitmap at its own size; null gives null.</summary>
        public static BitmapSource ToBitmapSource(this DrawingImage source)
        {
            if (source == null)
            {
                return null;
            }

            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.DrawImage(source, new Rect(0, 0, source.Width, source.Height));
            }

            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(source.Width), (int)Math.Ceiling(source.Height), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            bitmap.Freeze();
            return bitmap;
        }

        /// <summary>The version as the product shows it: Major.Minor(two digits).Build.Revision, e.g. 24.03.112.7.</summary>
        public static string ToModernDateFormat(this Version version)
        {
            return $"{version.Major}.{version.Minor:00}.{version.Build}.{version.Revision}";
        }
    }
}
