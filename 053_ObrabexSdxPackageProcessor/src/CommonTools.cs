/*
 * Static helpers used around package handling: readable byte sizes, HTML tag stripping, initials
 * and media labels from a user account, media-id conversion, filename sanitising and a
 * time-remaining estimate. GetMediaLabel chains ToInitials and NormalizeFilename, and the other
 * helpers stand alone and keep no state.
 */
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CommonData;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.Container;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Obrabex.Sdx.PackageProcessor
{
    public static class CommonTools
    {
        /// <summary>
        /// Formats a file size to its appropriate file size description
        /// </summary>
        /// <param name="size">Size in number of bytes</param>
        public static string GetFormattedSize(long size)
        {
            // Each step divides by 1024 and formats with one decimal in the current culture. For
            // example, 1023 gives "1023 bytes", 1536 gives "1.5KB" and 5,242,880 gives "5.0MB",
            // and anything from 1024 MB up is shown in GB.
            if (size < 1024) return String.Concat(size, " bytes");
            double sizeKb = size / 1024.0;
            if (sizeKb < 1024) return String.Concat(sizeKb.ToString("N1"), "KB");
            double sizeMb = sizeKb / 1024.0;
            if (sizeMb < 1024) return String.Concat(sizeMb.ToString("N1"), "MB");
            return String.Concat((sizeMb / 1024.0).ToString("N1"), "GB");
        }



        public static string StripHtmlTags(string html) {
            // The lazy pattern removes each span from a '<' to the nearest following '>', even
            // across newlines, so "a<b>c</b>" becomes "ac".
            return Regex.Replace(html, @"<(.|\n)*?>", string.Empty);
        }

        /// <summary>
        /// Uses the display name when present, otherwise the given, middle and surname initials,
        /// and falls back to the first three characters of the user principal name when no given
        /// name is set.
        /// </summary>
        public static string ToInitials(UserAccountInfo accountInfo)
        {
            StringBuilder sb = new StringBuilder("");
            if (!String.IsNullOrEmpty(accountInfo.DisplayName))
            {
                string[] names = accountInfo.DisplayName.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string name in names)
                {
                    char firstchar = name[0];
                    string firstCharStr = name.Substring(0, 1);
                    // Characters above code 255 keep a second character when the word has one, so
                    // "Жанна" contributes "Жа" while "Jane" contributes "J".
                    if (firstchar > 255 && name.Length > 1) {
                        firstCharStr = name.Substring(0, 2);
                    }
                    // Re-encodes the chosen characters from UTF-16 to UTF-8 bytes and decodes them
                    // back into a string before appending.
                    string firstCharUtf8 = Encoding.UTF8.GetString(Encoding.Convert(Encoding.Unicode, Encoding.UTF8, Encoding.Unicode.GetBytes(firstCharStr)));
                    sb.Append(firstCharUtf8);
                }

            }
            else
            {
                if (!String.IsNullOrEmpty(accountInfo.GivenName))
                {
                    sb.Append(accountInfo.GivenName[0]);

                    if (!String.IsNullOrEmpty(accountInfo.MiddleName))
                    {
                        sb.Append(accountInfo.MiddleName[0]);
                    }

                    if (!String.IsNullOrEmpty(accountInfo.Surname))
                    {
                        sb.Append(accountInfo.Surname[0]);
                    }

                }
                else
                {
                    sb.Append(accountInfo.UserPrincipalName.Substring(0, 3));
                }
            }
            return sb.ToString();

        }

        public static string GetMediaLabel(UserAccountInfo accountInfo)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(ToInitials(accountInfo));
            // The suffix uses local time, so "Jane Doe" yields "JD-" plus six date digits, a dash
            // and six time digits, and the whole label is then uppercased.
            sb.AppendFormat("-{0:yyMMdd-HHmmss}", System.DateTime.Now);
            return NormalizeFilename(sb.ToString().ToUpper());
        }

        public static SDXParameters MediaIdToSDXParameters(MediaId mediaId)
        {
            return new SDXParameters()
            {
                MediaId = mediaId.MediaGuid,
                OrganizationId = mediaId.OrganizationId.GetValueOrDefault(),
                ServerName = mediaId.ServerName
            };
        }

        /// <summary>
        /// Returns a filename with the characters that are invalid in file names replaced by underscore character
        /// </summary>
        public static string NormalizeFilename(string filename)
        {
            // Null yields an empty string. Which characters are invalid depends on the platform;
            // on Windows "a:b" becomes "a_b".
            if (filename == null) return string.Empty;

            char[] invalidCharacters = Path.GetInvalidFileNameChars();

            StringBuilder sb = new StringBuilder();

            foreach (char chr in filename)
            {
                /* Replace invalid chrs with underscore */
                if (invalidCharacters.Any(x => x == chr))
                    sb.Append("_");
                else
                    sb.Append(chr);
            }


            return sb.ToString();
        }

        /// <summary>
        /// Returns the estimated time remaining
        /// </summary>
        public static TimeSpan GetRemainingTime(long total, long done, TimeSpan elapsed)
        {
            // Assumes a constant rate: total 100, done 25 and 10 s elapsed give 10 / 25 * 75 = 30
            // s, and no progress returns zero instead of dividing by zero.
            return done <= 0 ?
                TimeSpan.Zero :
                TimeSpan.FromSeconds(elapsed.TotalSeconds / done * (total - done));
        }
    }
}
