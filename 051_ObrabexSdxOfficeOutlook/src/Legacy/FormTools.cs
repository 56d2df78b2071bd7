/*
 * Turns raw image bytes into a Bitmap, or returns null when the array is null or empty.
 */
using System.Drawing;
using System.IO;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.Legacy
{
    public static class FormTools
    {
        public static Image LoadIcon(byte[] data)
        {
            if (data == null || !data.Any())
            {
                // data is invalid so cannot do anything with it
                return null;
            }

            Bitmap img;

            using (MemoryStream ms = new MemoryStream(data))
            {
                using (Bitmap bmp = new Bitmap(ms, false))
                {
                    // Copying into a new Bitmap detaches the result from the MemoryStream, which
                    // GDI+ otherwise needs open for the image's lifetime, so the stream can be
                    // disposed on return.
                    img = new Bitmap(new Bitmap(ms, false));
                }
            }
            return img;
        }
    }
}
