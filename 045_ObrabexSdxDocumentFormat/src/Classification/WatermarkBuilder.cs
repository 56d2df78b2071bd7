/*
 * Renders watermark text into a square bitmap. ConvertTextToImage measures the text on a throwaway
 * 1x1 bitmap, asks ScaleFont for a font size that fits the text inside a maxWidth-by-maxWidth box,
 * then draws it rotated −45° in faint light grey on a white background. PaperSizes is a static
 * lookup from integer paper-kind keys to width/height pairs.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Obrabex.Sdx.DocumentFormat.Classification;

internal static class WatermarkBuilder
{
    /// <summary>
    /// Returns a new bitmap that is maxWidth pixels on each side, and the caller owns it. With a
    /// null fontSize the text is first measured at 72 points before it is rescaled. Example:
    /// maxWidth 500 gives a 500x500 image with its origin shifted to (200, 200) before the
    /// rotation.
    /// </summary>
    public static Bitmap ConvertTextToImage(string watermarkText, double maxWidth, string fontFamily, int? fontSize)
    {
        // first, create a dummy bitmap just to get a graphics object
        var bitmap = new Bitmap( 1, 1 );
        // The Graphics object is needed only so that MeasureString inside ScaleFont can measure
        // the text; nothing is drawn on this 1x1 bitmap.
        var graphicsTemp = Graphics.FromImage(bitmap);
        var font = new Font( fontFamily, fontSize ?? 72 );

        // The box is square, so ScaleFont fits the unrotated text inside maxWidth on both sides.
        var maxHeight = maxWidth;
        font = ScaleFont( graphicsTemp, watermarkText, new Size { Width = (int)maxWidth, Height = (int)maxHeight }, font );

        // now, create the actual bitmap
        var resultBitmap = new Bitmap( bitmap, (int)maxWidth, (int)maxHeight );
        var graphics = Graphics.FromImage( resultBitmap );
        graphics.Clear( Color.White );
        // Shifts the origin to 40% of each side, then rotates −45°, so the centred string runs
        // diagonally up and to the right around that point.
        graphics.TranslateTransform( (float)( maxWidth / 2.5 ), (float)( maxHeight / 2.5 ) );
        graphics.RotateTransform( -45 );

        var stringFormat = new StringFormat { Alignment = StringAlignment.Center, FormatFlags = StringFormatFlags.MeasureTrailingSpaces };
        // Alpha 80 out of 255 makes the light grey text mostly transparent over the white
        // background.
        graphics.DrawString( watermarkText, font, new SolidBrush( Color.FromArgb( 80, Color.LightGray ) ), 0, 0, stringFormat );

        graphics.Flush();

        return resultBitmap;
    }

    /// <summary>
    /// Scales the font by the smaller of the room/measured ratios, so the text grows or shrinks
    /// until its tighter dimension just fills the room. Example: room 600x600 and text measuring
    /// 300x100 at 72pt gives heightRatio 6 and widthRatio 2, so ratio 2 and a 144pt font.
    /// </summary>
    public static Font ScaleFont(Graphics g, string watermark, Size room, Font preferedFont)
    {
        var sizeF = g.MeasureString( watermark, preferedFont );

        // Find which dimension is closest to filling room.
        var heightRatio = room.Height / sizeF.Height;
        var widthRatio = room.Width / sizeF.Width;

        // Choose the smaller (further from filled) ratio.
        var ratio = heightRatio < widthRatio ? heightRatio : widthRatio;

        // Scale the existing font.
        var newSize = preferedFont.Size * ratio;

        // Only the family and the size carry over; style and unit come from the Font constructor
        // defaults.
        return new Font( preferedFont.FontFamily, newSize );
    }
    /// <summary>
    /// Each key is annotated with its paper-kind name, and each value holds a width and a height.
    /// Most entries put the longer side in Width.
    /// </summary>
    public static readonly Dictionary<int, Size> PaperSizes = new()
    {
        [1 /*PaperKind.Letter*/] = new Size { Width = 279, Height = 215 },
        [2 /*PaperKind.LetterSmall*/] = new Size { Width = 279, Height = 215 },
        [3 /*PaperKind.Tabloid*/] = new Size { Width = 432, Height = 279 },
        [4 /*PaperKind.Ledger*/] = new Size { Width = 279, Height = 432 },
        [5 /*PaperKind.Legal*/] = new Size { Width = 355, Height = 215 },
        [6 /*PaperKind.Statement*/] = new Size { Width = 216, Height = 140 },
        [7 /*PaperKind.Executive*/] = new Size { Width = 267, Height = 191 },
        [8 /*PaperKind.A3*/] = new Size { Width = 420, Height = 297 },
        [9 /*PaperKind.A4*/] = new Size { Width = 297, Height = 210 },
        [10 /*PaperKind.A4Small*/] = new Size { Width = 297, Height = 210 },
        [11 /*PaperKind.A5*/] = new Size { Width = 210, Height = 148 },
        [12 /*PaperKind.B4*/] = new Size { Width = 354, Height = 250 },
        [13 /*PaperKind.B5*/] = new Size { Width = 257, Height = 182 },
        [14 /*PaperKind.Folio*/] = new Size { Width = 330, Height = 215 },
        [15 /*PaperKind.Quarto*/] = new Size { Width = 275, Height = 215 },
        [16 /*PaperKind.Standard10x14*/] = new Size { Width = 355, Height = 254 },
        [17 /*PaperKind.Standard11x17*/] = new Size { Width = 431, Height = 279 },
        [18 /*PaperKind.Note*/] = new Size { Width = 279, Height = 215 },
        [19 /*PaperKind.Number9Envelope*/] = new Size { Width = 225, Height = 98 },
        [20 /*PaperKind.Number10Envelope*/] = new Size { Width = 241, Height = 104 },
        [21 /*PaperKind.Number11Envelope*/] = new Size { Width = 263, Height = 114 },
        [22 /*PaperKind.Number12Envelope*/] = new Size { Width = 279, Height = 114 },
        [23 /*PaperKind.Number14Envelope*/] = new Size { Width = 292, Height = 127 },
        [24 /*PaperKind.CSheet*/] = new Size { Width = 558, Height = 431 },
        [25 /*PaperKind.DSheet*/] = new Size { Width = 863, Height = 558 },
        [26 /*PaperKind.ESheet*/] = new Size { Width = 1117, Height = 863 },
        [27 /*PaperKind.DLEnvelope*/] = new Size { Width = 220, Height = 110 },
        [28 /*PaperKind.C5Envelope*/] = new Size { Width = 229, Height = 162 },
        [29 /*PaperKind.C3Envelope*/] = new Size { Width = 458, Height = 324 },
        [30 /*PaperKind.C4Envelope*/] = new Size { Width = 324, Height = 229 },
        [31 /*PaperKind.C6Envelope*/] = new Size { Width = 162, Height = 114 },
        [32 /*PaperKind.C65Envelope*/] = new Size { Width = 229, Height = 114 },
        [33 /*PaperKind.B4Envelope*/] = new Size { Width = 353, Height = 250 },
        [34 /*PaperKind.B5Envelope*/] = new Size { Width = 250, Height = 176 },
        [35 /*PaperKind.B6Envelope*/] = new Size { Width = 125, Height = 176 },
        [36 /*PaperKind.ItalyEnvelope*/] = new Size { Width = 230, Height = 110 },
        [37 /*PaperKind.MonarchEnvelope*/] = new Size { Width = 190, Height = 98 },
        [38 /*PaperKind.PersonalEnvelope*/] = new Size { Width = 165, Height = 92 },
        [39 /*PaperKind.USStandardFanfold*/] = new Size { Width = 279, Height = 377 },
        [40 /*PaperKind.GermanStandardFanfold*/] = new Size { Width = 330, Height = 215 },
        [41 /*PaperKind.GermanLegalFanfold*/] = new Size { Width = 330, Height = 215 },
        [256 /*PaperKind.Custom*/] = new Size { Width = 297, Height = 210 } // https://docs.microsoft.com/en-us/dotnet/api/system.drawing.printing.pagesetupdialog.paperkind?view=windowsdesktop-5.0
        // A4 is used when the paper kind is Custom
    };
}
