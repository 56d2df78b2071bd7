/*
 * Conversion helpers for the dialogs: they decode icon bytes and GDI bitmaps into WPF images, map
 * tag options, DLP captures and message restrictions to the models the dialog libraries show, and
 * test an address's domain against a wildcard whitelist. ToDlpMatches flattens captures into rows,
 * and ToDialogMatches then projects those rows into dialog-view rows. ToMessageRestriction and
 * UpdateMessageRestriction read and write an item's validity window as a pair.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Obrabex.ControlLibraries.DynamicTextControl;
using Obrabex.ControlLibraries.UserDialogs.Mediator.Models;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Bitmap = System.Drawing.Bitmap;
using DialogModels = Obrabex.ControlLibraries.DialogViews.Models;


namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    internal static class Extensions
    {
        public static BitmapSource ToBitmapSource( this byte[] buffer )
        {
            // BitmapCacheOption.OnLoad decodes all pixel data during Create, so the frame stays
            // usable after the using block disposes the stream.
            using ( MemoryStream stream = new MemoryStream( buffer ) )
            {
                return BitmapFrame.Create( stream,
                                           BitmapCreateOptions.None,
                                           BitmapCacheOption.OnLoad );
            }
        }

        public static BitmapSource ConvertBitmap( this Bitmap source )
        {
            // Wraps a GDI bitmap handle made from the Bitmap as a WPF source at full size: an
            // empty rectangle and empty size options keep the whole image unscaled.
            return Imaging.CreateBitmapSourceFromHBitmap( source.GetHbitmap(),
                                                          System.IntPtr.Zero,
                                                          System.Windows.Int32Rect.Empty,
                                                          BitmapSizeOptions.FromEmptyOptions() );
        }


        /// <summary>
        /// Maps each option field by field: Answer becomes Id, Title the Description and Subtitle
        /// the Name. Icon bytes are decoded only when present, so an option without an icon gets a
        /// null image.
        /// </summary>
        public static List<ControlLibraries.UserDialogs.Models.ClassificationItem> ToClassifications( this RequestTagOption[] options )
        {
            var classifications = new List<ControlLibraries.UserDialogs.Models.ClassificationItem>();

            foreach ( var option in options )
            {
                classifications.Add( new ControlLibraries.UserDialogs.Models.ClassificationItem
                {
                    Id = option.Answer,
                    Description = option.Title,
                    Name = option.Subtitle,
                    Image = option.Icon?.ToBitmapSource()
                } );
            }

            return classifications;
        }

        /// <summary>
        /// Compares the address's domain, the text after its first @, with each entry, ignoring
        /// case under the current culture. It returns true on the first entry that matches, and
        /// false for a null whitelist or an address without @.
        /// </summary>
        public static bool IsWhitelisted( string[] whitelist, string address )
        {
            foreach ( var item in ( whitelist ?? new string[ 0 ] ) )
            {
                // The domain is recomputed for each entry; an address without @ skips every entry.
                var index = address.IndexOf( "@", System.StringComparison.Ordinal );

                if ( index < 0 )
                {
                    continue;
                }

                var domain = address.Substring( index + 1, address.Length - index - 1 );

                // A leading star and any dots after it are stripped, e.g. *.a.b gives a.b, while *
                // or *. gives an empty suffix. Entries without a star give null.
                var suffix = item.StartsWith( "*" ) ? item.Substring( 1 ).TrimStart( new[] { '.' } ) : null;

                // An empty suffix matches any domain. Prefixing the dot keeps matches on a label
                // boundary: suffix a.b matches a.b and mail.a.b but not xa.b.
                if ( suffix != null && ( suffix.Length == 0
                                         || string.Equals( domain, suffix, System.StringComparison.CurrentCultureIgnoreCase )
                                         || domain.EndsWith( "." + suffix, System.StringComparison.CurrentCultureIgnoreCase ) ) )
                {
                    return true;
                }

                // Plain entries need an exact domain match, so a.b does not accept mail.a.b.
                if ( string.Equals( domain, item, System.StringComparison.CurrentCultureIgnoreCase ) )
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Flattens each capture into one row per matched word. Categories with no words, and
        /// captures with no categories, still produce a single "n/a" row so the match is never
        /// dropped. Without a DEM info (the dialogs' one-argument calls) the category is shown as is.
        /// </summary>
        public static IEnumerable<DlpMatch> ToDlpMatches( this IEnumerable<CapturedMatch> matches, ActiveDEMInfo activeDemInfo = null )
        {
            var processedMatches = new List<DlpMatch>();
            // Example: a capture with categories PCI holding two words and PII holding none yields
            // three rows, two for PCI and one n/a row for PII.
            foreach ( var match in matches )
            {
                var items = match.Matches;

                // The placeholder is added to the capture's own Matches collection, so the input
                // object is changed.
                if ( !items.Any() )
                {
                    items.Add( "n/a", new string[] { } );
                }

                foreach ( var item in items )
                {
                    var m = item.Value;

                    if ( m == null || m.Length == 0 )
                    {
                        m = new[] { "n/a" };
                    }

                    foreach ( var w in m )
                    {
                        // The localized name falls back to the raw key when there is no DEM info
                        // or its lookup is null or empty. GetCategoryName is called a second time
                        // when it does return a name.
                        var dlpMatch = new DlpMatch()
                        {
                            Category = item.Key,
                            Location = match.ToFriendlyFileName(),
                            LocalisedCategory = string.IsNullOrEmpty( activeDemInfo?.GetCategoryName( item.Key ) ) ? item.Key : activeDemInfo.GetCategoryName( item.Key ),
                            Match = w
                        };

                        processedMatches.Add( dlpMatch );
                    }
                }
            }

            // Building an array runs the loop at call time rather than deferring it, so the rows
            // and the placeholder change above happen at once.
            return processedMatches.ToArray();
        }

        /// <summary>The same rows as the dialog views' (007) matches, for the dialogs DialogService shows.</summary>
        public static IEnumerable<DialogModels.DlpMatch> ToDialogMatches( this IEnumerable<DlpMatch> matches )
        {
            // The dialog row's Category takes the localized name; the raw category key is not
            // carried over.
            return matches.Select( m => new DialogModels.DlpMatch { Location = m.Location, Category = m.LocalisedCategory, Match = m.Match } ).ToArray();
        }

        public static IEnumerable<DialogModels.Classification> ToDialogClassifications( this IEnumerable<ControlLibraries.UserDialogs.Models.ClassificationItem> items )
        {
            // Copies the four fields one to one; the same image object is referenced by both
            // models.
            return items.Select( i => new DialogModels.Classification { Id = i.Id, Name = i.Name, Description = i.Description, Image = i.Image } ).ToList();
        }

        /// <summary>
        /// The item's validity window as the restrictions dialog edits it: a bound is enabled when it is set.
        /// </summary>
        public static DialogModels.MessageRestriction ToMessageRestriction( this ISdxItemWrapper wrapper )
        {
            return new DialogModels.MessageRestriction
            {
                IsNotBeforeEnabled = wrapper.NotBeforeUtc != null,
                IsNotAfterEnabled = wrapper.NotAfterUtc != null,
                NotBefore = wrapper.NotBeforeUtc,
                NotAfter = wrapper.NotAfterUtc
            };
        }

        /// <summary>
        /// Writes the dialog's window back to the item (in UTC); a disabled bound clears it.
        /// </summary>
        public static void UpdateMessageRestriction( this ISdxItemWrapper wrapper, DialogModels.MessageRestriction restriction )
        {
            // An enabled bound with no value still ends up null, just like a disabled one.
            wrapper.NotBeforeUtc = restriction.IsNotBeforeEnabled ? restriction.NotBefore?.ToUniversalTime() : null;
            wrapper.NotAfterUtc = restriction.IsNotAfterEnabled ? restriction.NotAfter?.ToUniversalTime() : null;
        }

        public static string ToFriendlyFileName( this CapturedMatch match )
        {
            // Two reserved capture names, compared without case, are shown as localized labels
            // read from the shared file reader; any other file name is returned unchanged.
            if ( match.Filename.Equals( "@!MessageBody!@.txt", System.StringComparison.InvariantCultureIgnoreCase ) )
            {
                return FileReaderCache.ObrabexFileReader[ "DlpMatchMessageBodyFriendlyName" ];
            }

            if ( match.Filename.Equals( "@!Addresses!@.txt", System.StringComparison.InvariantCultureIgnoreCase ) )
            {
                return FileReaderCache.ObrabexFileReader[ "DlpMatchAddressesFriendlyName" ];
            }

            return match.Filename;
        }
    }
}
