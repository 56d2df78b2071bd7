/*
 * Static helpers shared across the client: killing and starting processes, turning byte buffers
 * into bitmaps, rounding and wording time spans, converting media ids and restriction lists to and
 * from strings, reading a stream into an array, building per-server application-data paths,
 * stripping HTML, and running an uninstaller named in the registry. The methods keep no state of
 * their own. Both folder helpers depend on the current AuthServerProfile. The media-id pair and
 * the restriction pair are each inverses of one string form.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EgAuthServerProfile = Obrabex.Sdx.ClientServer.CSLib.AuthServerProfile;
using cpV1 = Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.Common
{
    public class CommonToolBox
    {
        /// <summary>
        /// Kills every process with this name and waits up to five seconds for each to exit. A
        /// failure on one process is traced, and the loop moves on to the next.
        /// </summary>
        public static void KillProcesses(string processName)
        {
            Process[] proc = Process.GetProcessesByName(processName);
            foreach (Process p in proc)
            {
                try
                {
                    p.Kill();

                    p.WaitForExit(5000);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("Failed to stop process: " + processName);
                    Trace.Write(e.ToString());
                }
            }
        }

        /// <summary>
        /// Copying into a second Bitmap gives an image that no longer reads from the MemoryStream.
        /// GDI+ needs that stream, and it is disposed when the using block ends.
        /// </summary>
        public static Bitmap LoadIcon(Byte[] buffer)
        {
            using (MemoryStream ms = new MemoryStream(buffer))
            {
                Image bmp = new Bitmap(ms, false);
                return new Bitmap(bmp);
            }
        }

        /// <summary>
        /// Rounds up to the next whole multiple of roundValue seconds and keeps exact multiples.
        /// With roundValue 30, 61 s leaves remainder 1, so 29 is added, giving 90 s. 60 s stays 60
        /// s.
        /// </summary>
        public static TimeSpan RoundTimeSpan(TimeSpan source, int roundValue)
        {
            double roundedTotal = source.TotalSeconds;
            roundedTotal += (roundedTotal % roundValue == 0)
                                 ? 0
                                 : roundValue - (roundedTotal % roundValue);
            return TimeSpan.FromSeconds(roundedTotal);
        }

        public static string MediaIdToString(cpV1.MediaId mediaId)
        {
            return string.Format("{0}:{1}:{2}", mediaId.MediaGuid, mediaId.OrganizationId, mediaId.ServerName);
        }

        /// <summary>
        /// Reads the guid:guid:server form that MediaIdToString writes. A server name containing
        /// ':' splits into more than three parts and is rejected. Bad GUID text throws from the
        /// Guid constructor.
        /// </summary>
        public static cpV1.MediaId StringToMediaId(string value)
        {
            string[] split = value.Split(':');
            if(split.Length != 3)
            {
                throw new FormatException("Invalid media Id string");
            }
            return new cpV1.MediaId
                {
                    MediaGuid = new Guid(split[0]),
                    OrganizationId = new Guid(split[1]),
                    ServerName = split[2]
                };
        }

        /// <summary>
        /// Any exception is traced and turned into a null return, so callers must check for null.
        /// </summary>
        public static Process StartProcess(string fileName, string arguments)
        {
            Trace.WriteLine(arguments);
            try
            {
                return Process.Start(fileName, arguments);
            }
            catch (Exception e)
            {
                Trace.WriteLine("[StartProcess]" + e.Message);
            }
            return null;
        }

        public static string GetCreatorPath()
        {
            return string.Format("{0}\\{1}", Path.GetDirectoryName(Application.ExecutablePath), "SDXCreator.exe");
        }

        /// <summary>
        /// Reads to the end of the stream into an array sized exactly to the data, doubling the
        /// buffer when it fills. With initialLength 4 and six bytes, the first Read fills 4 bytes.
        /// A probe byte is then read and kept, the buffer grows to 8, and the next Read adds 1. The
        /// read after that returns 0, and a 6-byte copy is returned. An empty stream gives an empty
        /// array.
        /// </summary>
        public static byte[] ReadFileFully(Stream stream, int initialLength)
        {
            if (initialLength < 1)
            {
                // If we have been passed an invalid estimate, use the default initial buffer size (32kb).
                initialLength = 32768;
            }
            var buffer = new byte[initialLength];
            var read = 0;
            int chunk;
            while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
            {
                read += chunk;
                // If the array is full, need to grow it.
                if (read != buffer.Length) continue;
                // If we are at the end of the stream return here to limit re-allocation.
                var nextByte = stream.ReadByte();
                // If the data ends exactly at the buffer size, the full buffer is returned without
                // a trimming copy.
                if (nextByte == -1)
                {
                    return buffer;
                }
                var temp = new byte[buffer.Length * 2];
                Array.Copy(buffer, temp, buffer.Length);
                // The probe byte is already consumed from the stream, so it must be stored before
                // reading on.
                temp[read] = (byte)nextByte;
                buffer = temp;
                read++;
            }
            // Buffer isn't full, no need to do another array copy.
            var ret = new byte[read];
            Array.Copy(buffer, ret, read);
            return ret;
        }

        public static string GetUsersProfileFolder(string userIdentity)
        {
            string pLocalAppData = GetLocalAppFolder();
            return Path.Combine(pLocalAppData, userIdentity);
        }

        /// <summary>
        /// Builds LocalApplicationData\Obrabex\&lt;authentication server&gt;, giving each server
        /// profile its own folder. Nothing is created on disk.
        /// </summary>
        public static string GetLocalAppFolder()
        {
            var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(localAppData,
                                          string.Format(@"Obrabex\{0}", EgAuthServerProfile.Current.AuthenticationServer));
        }

        /// <summary>
        /// From 60 minutes up, only the exact 1-hour case shows minutes and seconds; otherwise hours
        /// alone are shown. Days are never shown, so 25 h prints as "1 hours".
        /// </summary>
        public static string FormatTimeSpan(TimeSpan ts)
        {
            var sb = new StringBuilder();
            // Worst case
            if (ts.TotalMinutes >= 60)
            {
                // ts.Hours is the hours component, not the total, so this branch takes 60 to 119
                // minutes and also 25 hours. For example, 90 minutes gives "1 hour 30 minutes and
                // 0 seconds", and 150 minutes gives "2 hours".
                if (ts.Hours == 1)
                {
                    sb.AppendFormat("{0} hour {1} minutes and {2} seconds", ts.Hours, ts.Minutes, ts.Seconds);
                }
                else
                {
                    sb.AppendFormat("{0} hours", ts.Hours);
                }
            }
            else if (ts.TotalMinutes >= 1)
            {
                if (ts.Minutes == 1)
                {
                    sb.AppendFormat("{0} minute and {1} seconds", ts.Minutes, ts.Seconds);
                }
                else
                {
                    sb.AppendFormat("{0} minutes and {1} seconds", ts.Minutes, ts.Seconds);
                }
            }
            else
            {
                // Below one minute only whole seconds show, so 0.5 s prints as "0 seconds".
                if (ts.Seconds == 1)
                {
                    sb.AppendFormat("{0} second", ts.Seconds);
                }
                else
                {
                    sb.AppendFormat("{0} seconds", ts.Seconds);
                }
            }
            return sb.ToString();
        }

        /// <summary>Removes HTML link tags from text, if the HTML is unparsable the
        /// text is returned unchanged</summary>
        /// <param name="text">Text to be unlinked</param>
        /// <returns>Unlinked text</returns>
        public static string HtmlRemoveLinkTags(string text)
        {
            //This pattern matches <a> tags
            var linkPattern = new StringBuilder();
            // The pattern needs at least one character between "<a" and "href". The href value may
            // be double-quoted, single-quoted or bare. The link text up to the first "</a>" is
            // captured lazily as group "a". Without RegexOptions.Singleline, link text spanning a
            // line break does not match.
            linkPattern.Append("<a[^>]+");
            linkPattern.Append(@"href\s*=\s*"); //href attribute
            linkPattern.Append(@"(?:""(?<href>[^""]*)""|'(?<href>[^']*)'|(?<href>[^""'>\s]+))"); //The match region is named 'href'
            linkPattern.Append("[^>]*>(?<a>.*?)</a>"); //Any other attributes that the tag might have, and then closing tag

            var linkRegex = new Regex(linkPattern.ToString(), RegexOptions.IgnoreCase);
            var unlinkedText = new StringBuilder(text);

            var matchedGroups = linkRegex.Match(text);
            while (matchedGroups.Success)
            {
                // Matches come from the original text. StringBuilder.Replace swaps every
                // occurrence of the matched tag, so a repeated identical link is already gone when
                // its later matches come up.
                var aValue = matchedGroups.Groups["a"].Value;

                //Replace the <a> tag with the group
                unlinkedText.Replace(matchedGroups.Value, aValue);

                matchedGroups = matchedGroups.NextMatch();
            };

            return unlinkedText.ToString();
        }
        /// <summary>Strips all HTML tags from text, if the HTML is unparsable the
        /// text is returned unchanged</summary>
        /// <param name="html">Text to be stripped</param>
        /// <returns>Stripped text</returns>
        public static string StripHtmlTags(string html)
        {
            // Removes everything from each '<' to the nearest following '>', across line breaks
            // too.
            return Regex.Replace(html, "<(.|\n)*?>", string.Empty);
        }

        /// <summary>
        /// This method will uninstall the 'Switch' browser if for some
        /// reason the installer has failed to do this.
        /// </summary>
        public static void SwitchBrowserUninstall()
        {
            try
            {
                // A missing key does nothing. Any failure, including an absent default value, is
                // traced by the catch below.
                const string keyPath = @"Software\Classes\Obrabex Switch Package\shell\open\command";
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(keyPath, true))
                {
                    if (key != null)
                    {
                        var uninstallFileName = (string)key.GetValue("");

                        // Split if format e.g.
                        // "C:\Users\<user>\AppData\Roaming\Obrabex\Switch\swpackagehandler.exe" "%1"
                        string[] tokens = Regex.Split(uninstallFileName, "([/]{0,1}.*?\".*?\"| [^\"]*? )");

                        // The split pattern has a capturing group, so Regex.Split also returns the
                        // matched pieces. Empty pieces are skipped, and only the first non-empty
                        // one is started with "/uninstall".
                        foreach (var token in tokens)
                        {
                            if (string.IsNullOrEmpty(token))
                                continue;

                            Process.Start(token, "/uninstall");
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Trace.Write("[BrowserUninstall] Failed: " + e.Message);
            }
        }

        public static string GetRoamingAppFolder()
        {
            var Appdata = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            return Path.Combine(Appdata,
                                          string.Format(@"Obrabex\{0}", EgAuthServerProfile.Current.AuthenticationServer));
        }

        /// <summary>
        /// A leading '!' marks a required restriction: "!NoPrint=1" gives Id "NoPrint", Value "1"
        /// and IsOptional false. Null input or a null list returns null.
        /// </summary>
        public static cpV1.Restriction[] AdditionalRestrictionsToRestrictionList(AdditionalRestrictions additionalRestrictions)
        {
            if (additionalRestrictions == null || additionalRestrictions.Restrictions == null)
            {
                return null;
            }

            var restrictionList = new List<cpV1.Restriction>();

            foreach(string restriction in additionalRestrictions.Restrictions)
            {
                // Empty parts are dropped, so "NoPrint=" yields one part and spl[1] throws
                // IndexOutOfRangeException.
                string[] spl = restriction.Split(new []{'='}, StringSplitOptions.RemoveEmptyEntries);
                restrictionList.Add(new cpV1.Restriction
                    {
                        Id = spl[0].TrimStart('!'),
                        Value = spl[1],
                        IsOptional = !spl[0].StartsWith("!")
                    });
            }

            return restrictionList.ToArray();
        }

        /// <summary>
        /// Writes the "!id=value" or "id=value" form that AdditionalRestrictionsToRestrictionList
        /// parses.
        /// </summary>
        public static string[] RestrictionListToAdditionalRestrictionString(cpV1.Restriction[] currentRestrictions)
        {
            var restrictionList = new List<string>();
            foreach(cpV1.Restriction restriction in currentRestrictions)
            {
                restrictionList.Add(string.Format("{0}{1}={2}", restriction.IsOptional ? string.Empty : "!", restriction.Id, restriction.Value));
            }
            return restrictionList.ToArray();
        }
    }
}
