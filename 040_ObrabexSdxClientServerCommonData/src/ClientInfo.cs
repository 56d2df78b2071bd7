using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Management;
using System.Reflection;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Obrabex.Common.Crypto;

namespace Obrabex.Sdx.ClientServer.CommonData
{
    /// <summary>
    /// Define the client info structure which includes client type, client version, OS name, language, etc.
    /// </summary>
    public sealed class ClientInfo
    {
        /// <summary>
        /// OS information passed to GetVersionEx().
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct OSVERSIONINFOEX
        {
            /// <summary>
            /// Sequential Unicode layout mirrors the native OSVERSIONINFOEXW; field order and sizes
            /// must not change or the native call writes into the wrong fields.
            /// </summary>
            public Int32 dwOSVersionInfoSize;
            public Int32 dwMajorVersion;
            public Int32 dwMinorVersion;
            public Int32 dwBuildNumber;
            public Int32 dwPlatformId;
            /// <summary>
            /// Fixed 128-character inline buffer, so the struct size passed in dwOSVersionInfoSize
            /// includes 256 bytes for this string.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public Int16 wServicePackMajor;
            public Int16 wServicePackMinor;
            public Int16 wSuiteMask;
            public Byte wProductType;
            public Byte wReserved;
        }

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        /// <summary>
        /// Used after GetVersionEx so its values replace the ones GetVersionEx filled in when the
        /// call succeeds.
        /// </summary>
        [DllImport("ntdll.dll", SetLastError = true)]
        private static extern bool RtlGetVersion(ref OSVERSIONINFOEX osVersionInfo);

        /// <summary>
        /// OS string when running under Win32.
        /// </summary>
        private static readonly string s_osVersion;

        /// <summary>
        /// This is a unique id for the machine this is coming from.  Ideally it can last as long as it can,
        /// but we would like to keep it as anonymous as possible.
        /// </summary>
        private static readonly string s_sCookie;

        /// <summary>
        /// Client Type.
        /// </summary>
        private static string s_unknown;

        /// <summary>
        /// Type of the client.
        /// </summary>
        [XmlAttribute("type")]
        public string ClientType { get; set; }

        /// <summary>
        /// Client program version number
        /// </summary>
        [XmlAttribute("version")]
        public string ClientVersion { get; set; }

        /// <summary>
        /// A unique identifier that tracks this client program. Does not need to be secure.
        /// </summary>
        [XmlAttribute("cookie")]
        public string Cookie { get; set; }

        /// <summary>
        /// The client program's language.
        /// </summary>
        [XmlAttribute("language")]
        public string Language { get; set; }

        /// <summary>
        /// The client machine's OS.
        /// </summary>
        [XmlAttribute("os")]
        public string OS { get; set; }

        /// <summary>
        /// The client machine's time zone in seconds.  Use format: TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalSeconds;
        /// </summary>
        [XmlAttribute("tzo")]
        public int TimeZoneOffset { get; set; }

        /// <summary>
        /// The client machine's capabilities. For example, if the client supports errors in a specific format, the clients should set
        /// Caps to Capabilities.ErrorFormat.
        /// </summary>
        [XmlAttribute("caps")]
        public string Capabilities { get; set; }

        /// <summary>
        /// The ip address of the machine for use by services on the box.
        /// </summary>
        [XmlAttribute("ip")]
        public string IP { get; set; }

        /// <summary>
        /// Get OIC(Official Certification) builds default capabilities.
        /// </summary>
        public static string DefaultCapabilities { get { return "_OIC=2|"; } }

        /// <summary>
        /// Builds the anonymous machine cookie: a SHA-1 of hardware identifiers cut to 16 bytes and
        /// shown as a GUID with a one-letter prefix.
        /// </summary>
        private class Hash
        {
            public static string GetHash()
            {
                try
                {
                    using (HashAlgorithm hashMe = CryptoFactory.CreateSHA1())
                    {
                        // Fields are joined with "|" so adjacent values cannot run together;
                        // changing the order or the set of fields changes every machine's cookie.
                        string id = string.Join("|", new string[] {
                    BiosId(),
                    BaseId(),
                    Uuid()
                });

                        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(id);
                        byte[] hash = hashMe.ComputeHash(bytes);
                        byte[] guid = new byte[16];
                        // Only the first 16 of the 20 SHA-1 bytes are kept, the size a Guid needs.
                        Array.Copy(hash, 0, guid, 0, 16);
                        // The 'R' prefix marks an id from hardware identifiers, as opposed to the
                        // 'Z' fallback.
                        return 'R' + new Guid(guid).ToString();
                    }
                }
                catch
                {
                    // Any WMI or hashing failure yields null so the caller can fall back to
                    // GetFailureId.
                    return null; // Could not get a hash.  You missed a machine identifier that was supposed to be there.
                }
            }

            /// <summary>
            /// Fallback id from machine, user, domain and OS major version; it changes if any of
            /// these change, and gets the 'Z' prefix.
            /// </summary>
            public static string GetFailureId()
            {
                using (HashAlgorithm hashMe = CryptoFactory.CreateSHA1())
                {
                    string id = string.Join("|", new string[] {
                            Environment.MachineName,
                            Environment.UserName,
                            Environment.UserDomainName,
                            Environment.OSVersion.Platform.ToString(),
                            Environment.OSVersion.Version.Major.ToString(),
                        });

                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(id);
                    byte[] hash = hashMe.ComputeHash(bytes);
                    byte[] guid = new byte[16];
                    Array.Copy(hash, 0, guid, 0, 16);
                    return 'Z' + new Guid(guid).ToString();
                }
            }

            /// <summary>
            /// Returns the property of the first instance whose flag property reads "True", or ""
            /// when none does; a missing flag value throws out of the loop.
            /// </summary>
            private static string Identifier(string wmiClass, string wmiProperty, string wmiMustBeTrue)
            {
                string result = "";
                ManagementClass mc = new ManagementClass(wmiClass);
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    // Compared as the string "True" because WMI values come back as boxed objects.
                    if (mo[wmiMustBeTrue].ToString() == "True")
                    {
                        if (string.IsNullOrEmpty(result))
                        {
                            try
                            {
                                result = mo[wmiProperty].ToString();
                                break;
                            }
                            catch { }
                        }
                    }
                }
                return result;
            }

            /// <summary>
            /// Only the first instance is looked at: the loop breaks after it whether or not the
            /// property was null, so a null value gives "".
            /// </summary>
            private static string Identifier(string wmiClass, string wmiProperty)
            {
                string result = "";
                ManagementClass mc = new ManagementClass(wmiClass);
                foreach (ManagementObject mo in mc.GetInstances())
                {
                    if (result == "")
                    {
                        try
                        {
                            if (mo[wmiProperty] != null)
                                result = mo[wmiProperty].ToString();
                            break;
                        }
                        catch { }
                    }
                }
                return result;
            }

            /// <summary>
            /// Concatenated without separators; an empty value just drops out of the string.
            /// </summary>
            private static string BiosId()
            {
                return Identifier("Win32_BIOS", "Manufacturer")
                + Identifier("Win32_BIOS", "IdentificationCode")
                + Identifier("Win32_BIOS", "SerialNumber");
            }

            private static string DiskId()
            {
                return Identifier("Win32_DiskDrive", "Model")
                + Identifier("Win32_DiskDrive", "Manufacturer")
                + Identifier("Win32_DiskDrive", "Signature")
                + Identifier("Win32_DiskDrive", "TotalHeads");
            }

            private static string BaseId()
            {
                return Identifier("Win32_BaseBoard", "Model")
                + Identifier("Win32_BaseBoard", "Manufacturer")
                + Identifier("Win32_BaseBoard", "Name")
                + Identifier("Win32_BaseBoard", "SerialNumber");
            }

            private static string VideoId()
            {
                return Identifier("Win32_VideoController", "DriverVersion")
                + Identifier("Win32_VideoController", "Name");
            }

            private static string Uuid()
            {
                return Identifier("Win32_ComputerSystemProduct", "UUID");
            }
        };

        /// <summary>
        /// Computed once per process: the OS string and cookie are fixed for the life of the
        /// process and shared by all instances.
        /// </summary>
        static ClientInfo()
        {
            // Set static variables
            s_unknown = Sdx.ClientServer.CommonData.ClientType.Unknown.ToString();

            int platform = (int)Environment.OSVersion.Platform;
            // Non-NT platforms get a managed-API version string, with the platform number offset
            // by 100 in the "pt" slot to tell it apart from a native product type.
            if (platform != (int)PlatformID.Win32NT)
            {
                int sp = 0;
                // Takes the first digit run of the service pack text, e.g. "Service Pack 2" gives
                // 2; no digits leaves 0.
                Match match = Regex.Match(Environment.OSVersion.ServicePack, @"\d+");
                if (match.Success)
                {
                    sp = Convert.ToInt32(match.Value);
                }

                Version osVersion = Environment.OSVersion.Version;
                s_osVersion = string.Format("{0}.{1} pt:{2} b:{3} sp:{4}",
                    osVersion.Major, osVersion.Minor, platform + 100, osVersion.MajorRevision, sp);

                // Hardware hashing is skipped outside Win32NT and the fallback id is used
                // directly.
                s_sCookie = Hash.GetFailureId();
            }
            else
            {
                s_osVersion = getWin32OsVersion();
                // Falls back to the environment-based id when hardware hashing returns null.
                s_sCookie = Hash.GetHash() ?? Hash.GetFailureId();
            }
        }

        private static string getWin32OsVersion()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            // The size field must be set before the call; the native API uses it to pick the
            // structure version.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
            GetVersionEx(ref osVersionInfo);
            try
            {
                // A fresh struct with dwOSVersionInfoSize set; if the call throws (e.g. missing
                // entry point) or fails, the GetVersionEx values are kept.
                var osVersionInfo_Ex = new OSVERSIONINFOEX();
                osVersionInfo_Ex.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));
                // The native status is zero on success, which marshals as false.
                if (!RtlGetVersion(ref osVersionInfo_Ex))
                    osVersionInfo = osVersionInfo_Ex;
            }
            catch
            { }
            return string.Format("{0}.{1} pt:{2} b:{3} sp:{4}",
                osVersionInfo.dwMajorVersion, osVersionInfo.dwMinorVersion,
                osVersionInfo.wProductType, osVersionInfo.dwBuildNumber, osVersionInfo.wServicePackMajor);
        }

        /// <summary>
        /// Export as a string, removing unnecessary separators.
        /// In compatibility-critical contexts (e.g. Scoot), NEVER CHANGE THIS FORMAT.
        /// </summary>
        public string ToCompactString()
        {
            // Fields are pipe-separated; proc turns pipes to '~' in version and OS, but
            // capabilities keep their own '|' separators, so the field count varies and only the
            // first and last positions are dependable.
            return ClientType + "|" + proc(ClientVersion) + "|" + proc(OS) + "|" + proc(Capabilities?.Trim().Trim('|').Trim(), replacePipe: false) + "|" + Language;
        }

        /// <summary>
        /// Read language out of a compact string. Relies on language being last.
        /// </summary>
        public static string LanguageFromCompactString(string compactString)
        {
            if (compactString == null) { return null; }
            string[] parts = compactString.Split('|');
            // Fewer than five parts means there is no language field; with extra pipes from
            // capabilities the last part is still the language.
            if (parts.Length <= 4) { return null; }
            return parts.Last();
        }

        /// <summary>
        /// Null becomes "" and values of 50 or more characters are cut to 50; pipes are replaced
        /// only in cut values, so a shorter value keeps any '|' it has.
        /// </summary>
        private static string proc(string s, bool replacePipe = true)
        {
            if(s == null)
            {
                return string.Empty;
            }

            if(s.Length < 50)
            {
                return s;
            }

            s = s.Substring(0, 50);

            if(!replacePipe)
            {
                return s;
            }

            return s.Replace('|', '~');
        }

        /// <summary>
        /// Converts the value of this instance to its equivalent string representation.
        /// </summary>
        /// <returns>The string representation of the value of this instance.</returns>
        public override string ToString()
        {
            return String.Format("ClientInfo(Type={0}, Version={1}, OS={2}, Language={3}, TZO={4}, Cookie={5}, Caps={6}, IP={7})",
                this.ClientType, this.ClientVersion, this.OS, this.Language, this.TimeZoneOffset, this.Cookie, this.Capabilities, this.IP);
        }

        /// <summary>
        /// Create a ClientInfo populated with the current field data.
        /// </summary>
        /// <returns>The newly-created ClientInfo.</returns>
        public static ClientInfo CreateCurrent()
        {
            // ClientType is always the unknown value here and Capabilities and IP stay null;
            // callers set them afterwards.
            return new ClientInfo
            {
                ClientType = s_unknown,
                ClientVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                OS = s_osVersion,
                Language = CultureInfo.CurrentUICulture.Name,
                TimeZoneOffset = (int)TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).TotalSeconds,
                Cookie = s_sCookie,
            };
        }
        /// <summary>
        /// Create a ClientInfo populated with unknown field data.
        /// </summary>
        /// <returns>The newly-created ClientInfo.</returns>
        public static ClientInfo CreateUnknown()
        {
            return new ClientInfo
            {
                OS = string.Empty,
                Language = "en-US",
                ClientVersion = string.Empty,
                TimeZoneOffset = 0
            };
        }

        /// <summary>
        /// Create a shallow copy of this ClientInfo.
        /// </summary>
        /// <returns>The copy.</returns>
        public ClientInfo Copy()
        {
            // Shallow copy; all members are strings or ints, so the copy shares no mutable state.
            return (ClientInfo)MemberwiseClone();
        }
    }
}
