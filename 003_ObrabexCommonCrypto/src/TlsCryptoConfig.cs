/*
 * Reads and changes the machine-wide Windows Schannel configuration: protocol switches in the
 * SCHANNEL registry keys and the ordered cipher-suite list of the local "SSL" context through the
 * BCrypt context-function API. ApplyPreset ties the pieces together: EnableProtocols writes
 * registry values only for sides whose state differs, SortAndFilterSuites orders the known suites
 * by weight and filters them with wildcard patterns, and EnableCryptoSuites replaces the enabled
 * list when it differs. GetSuiteFromSslStream separately reads the negotiated suite of a live
 * SslStream through reflection and QueryContextAttributes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Obrabex.Common.Crypto
{
    public static class TlsCryptoConfig
    {
        /// <summary>
        /// Each preset pairs include patterns, applied in order with '*' turned into a lazy regex
        /// wildcard, with unanchored exclude regexes; the trailing '*' include appends every
        /// remaining suite, and '_SHA$' in the secure exclude drops suites whose names end in _SHA.
        /// </summary>
        public const string NormalPreset = "Normal";
        public const string NormalPresetInclude = "TLS_ECDHE_RSA_*;TLS_ECDHE_*;TLS_AES_*;*";
        public const string NormalPresetExclude = "TLS_DHE_;_3DES;_DES;_MD5;_RC2;_RC4;_NULL;_EXPORT";
        public const string SecurePreset = "Secure";
        public const string SecurePresetInclude = "TLS_ECDHE_RSA_*;TLS_ECDHE_*;TLS_AES_*;*";
        public const string SecurePresetExclude = "TLS_DHE_;_3DES;_DES;_MD5;_RC4;_RC2;_NULL;_EXPORT;_SHA$";
        public const string Tls12Preset = "TLS1.2";
        /// <summary>
        /// Without a bare '*' this include list admits only suites matching one of its SHA-2 and
        /// GCM patterns, so every other suite is left out of the enabled list.
        /// </summary>
        public const string Tls12PresetInclude = "TLS_ECDHE_*SHA256;TLS_ECDHE_*SHA384;TLS_ECDHE_*SHA512*;TLS_AES_*_GCM_SHA*;TLS_PSK_*SHA256;TLS_PSK_*SHA384;TLS_PSK_*SHA512*";
        public const string Tls12PresetExclude = "TLS_DHE_;_3DES;_DES;_MD5;_RC4;_RC2;_NULL;_EXPORT";

        /// <summary>
        /// Interface identifiers passed as dwInterface to the BCrypt context functions; BCRYPT and
        /// NCRYPT names share the values 2 to 5, and NCRYPT_SCHANNEL_INTERFACE selects the Schannel
        /// cipher-suite list.
        /// </summary>
        private enum InterfaceId : int
        {
            BCRYPT_CIPHER_INTERFACE = 1,
            BCRYPT_HASH_INTERFACE = 2,
            BCRYPT_ASYMMETRIC_ENCRYPTION_INTERFACE = 3,
            BCRYPT_SECRET_AGREEMENT_INTERFACE = 4,
            BCRYPT_SIGNATURE_INTERFACE = 5,
            BCRYPT_RNG_INTERFACE = 6,
            NCRYPT_HASH_INTERFACE = 2,
            NCRYPT_ASYMMETRIC_ENCRYPTION_INTERFACE = 3,
            NCRYPT_SECRET_AGREEMENT_INTERFACE = 4,
            NCRYPT_SIGNATURE_INTERFACE = 5,
            NCRYPT_KEY_STORAGE_INTERFACE = 0x00010001,
            NCRYPT_SCHANNEL_INTERFACE = 0x00010002,
            NCRYPT_SCHANNEL_SIGNATURE_INTERFACE = 0x00010003,
        }

        /// <summary>
        /// Command codes sent as int to NativeMethods.WrapperControl; RefreshSecur32 sends Refresh.
        /// </summary>
        private enum Secure32Command : int
        {
            Disable = 0,
            Enable = 1,
            GetStatus = 2,
            Refresh = 3,
            DebugOn = 4,
            DebugOff = 5,
        }

        /// <summary>
        /// Orders suites by descending weight; ties fall back to reverse culture-sensitive string
        /// order, so "TLS_B" sorts before "TLS_A".
        /// </summary>
        private class comp : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                if (weight(x) == weight(y))
                    return String.Compare(y, x);
                else
                    return weight(y) - weight(x);
            }
            /// <summary>
            /// Scores a suite name from prefixes and substrings. Example:
            /// TLS_ECDHE_ECDSA_WITH_AES_256_GCM_SHA384 scores 10 + 20 + 20 + 10 + 10 = 70, while
            /// TLS_RSA_WITH_AES_128_CBC_SHA scores 10 + 10 - 10 = 10; the _NULL and _EXPORT
            /// penalties push such suites to the end.
            /// </summary>
            private int weight(string x)
            {
                var w = 0;
                if (x.StartsWith("TLS_"))
                    w += 10;
                if (x.StartsWith("TLS_ECDHE_ECDSA"))
                    w += 20;
                if (x.StartsWith("TLS_ECDHE_RSA"))
                    w += 5;
                if (x.Contains("_GCM_"))
                    w += 20;
                if (x.Contains("RC4"))
                    w -= 100;
                if (x.Contains("_AES"))
                    w += 10;
                if (x.Contains("_AES_256"))
                    w += 10;
                if (x.EndsWith("_SHA256"))
                    w += 20;
                if (x.EndsWith("_SHA"))
                    w -= 10;
                if (x.Contains("_EXPORT"))
                    w -= 200;
                if (x.Contains("_NULL"))
                    w -= 500;
                return w;
            }
        }

        /// <summary>True on Windows NT 6.0 or later.</summary>
        public static bool IsBCryptAvailable
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT 
                    && Environment.OSVersion.Version.Major >= 6; }
        }

        /// <summary>
        /// Names accepted by ApplyPreset, in the order of its switch cases.
        /// </summary>
        public static string[] GetPresetNames()
        {
            return new[] { NormalPreset, SecurePreset, Tls12Preset };
        }

        /// <summary>
        /// <b>Warning:</b> This changes the machine configuration of protocols and cipher suites,
        /// which may reenable Security Risks like TLS 1.0.
        /// Use with caution! Security testing is recommended!
        /// </summary>
        /// <exception cref="System.ArgumentException" />
        public static bool ApplyPreset(string presetName)
        {
            // The result reports only protocol registry changes; the suite list may be rewritten
            // even when false is returned.
            var modified = false;
            switch (presetName)
            {
                case NormalPreset:
                    // Against GetKnownProtocols this enables TLS 1.0, 1.1 and 1.2 and disables PCT
                    // 1.0, SSL 2.0 and SSL 3.0 on both sides.
                    modified = EnableProtocols(x => x.StartsWith("T"));
                    EnableCryptoSuites(SortAndFilterSuites(null,
                        NormalPresetInclude.Split(';'),
                        NormalPresetExclude.Split(';')));
                    break;
                case SecurePreset:
                    // GetKnownProtocols has no "TLS 1.3" entry, so this enables TLS 1.2 alone and
                    // disables every other listed protocol.
                    modified = EnableProtocols(x => x == "TLS 1.2" || x == "TLS 1.3");
                    EnableCryptoSuites(SortAndFilterSuites(null,
                        SecurePresetInclude.Split(';'),
                        SecurePresetExclude.Split(';')));
                    break;
                case Tls12Preset:
                    modified = EnableProtocols(x => x == "TLS 1.2" || x == "TLS 1.3");
                    EnableCryptoSuites(SortAndFilterSuites(null,
                        Tls12PresetInclude.Split(';'),
                        Tls12PresetExclude.Split(';')));
                    break;
                default:
                    // Any other name, null included, throws before anything is changed.
                    throw new ArgumentException("Invalid preset " + presetName);
            }
            return modified;
        }

        /// <summary>
        /// Sets the SCHANNEL registry values of a protocol for the client or server side.
        /// </summary>
        public static void EnableProtocol(string protocol, bool server, bool enabled)
        {
            // Registry.SetValue creates the key path if needed; the int value -1 is stored as
            // REG_DWORD 0xFFFFFFFF.
            var REG_KEY = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols\" + protocol 
                + (server ? @"\Server" : @"\Client");
            Registry.SetValue(REG_KEY, "Enabled", enabled ? -1 : 0);
            // If DisabledByDefault is set, the Enabled flag specifies wether it can be used when the client / server explicitly allows it.
            Registry.SetValue(REG_KEY, "DisabledByDefault", enabled ? 0 : 1);
        }

        /// <summary>
        /// Sorting only conforms to basic needs, not highly secure.
        /// <param name="suites">the list of all suites to sort and filter, or null to use known suites</param>
        /// <param name="include">Without Wildcard no suites match. Any suites must be included here.</param>
        /// <param name="exclude">typically used to kick out any narrow-scope ciphers</param>
        /// </summary>
        /// <example>
        /// CryptoSuites = SortAndFilterSuites(null, new string[] { "TLS_ECDHE_PSK_*",  "TLS_PSK_*" }, new string[] {});
        /// </example>
        /// <remarks>GetEnabledSuites can be used to produce the sorted suites.</remarks>
        public static string[] SortAndFilterSuites(IEnumerable<string> suites, string[] include, string[] exclude)
        {
            // With null input the candidates are the subkey names of the local default Schannel
            // configuration.
            if (suites == null)
                suites = GetKnownSuites();

            // Sorting first means that within each include pattern the matches keep weight order.
            var prioritySuites = new List<string>(suites);
            prioritySuites.Sort(new comp());

            var ret = new List<string>();
            // Include patterns are processed in order, so suites matched by an earlier pattern
            // come before those of a later one; a null include acts as a single '*'. Example: with
            // the presets, TLS_ECDHE_RSA_* takes those suites first, then TLS_ECDHE_*, and '*'
            // appends the rest.
            foreach (var allow in (include ?? new string[] { "*" }))
            {
                foreach (var candidate in prioritySuites)
                {
                    // Skips suites already taken by an earlier pattern, so each suite appears at
                    // most once.
                    if (ret.Contains(candidate))
                        continue;
                    // Only '*' is translated; the pattern is otherwise a regex that may match
                    // anywhere in the name, e.g. TLS_AES_* also matches a name containing TLS_AES_
                    // in the middle.
                    if (Regex.IsMatch(candidate, allow.Replace("*", ".*?")))
                    {
                        var add = true;
                        // A suite matching any exclude regex is dropped even though an include
                        // pattern matched it; a null exclude drops nothing.
                        foreach (var prev in (exclude ?? new string[] { }))
                            if (Regex.IsMatch(candidate, prev.Replace("*", ".*?")))
                            {
                                add = false;
                                break;
                            }

                        if (add)
                            ret.Add(candidate);
                    }
                }
            }

            // SHA1 suites are last, unless ECDHE is used, which we prefer over SHA2
            var ret2 = new List<string>();
            // Stable split: SHA-1 suites without ECDHE, such as TLS_RSA_WITH_AES_128_CBC_SHA, move
            // to the end in their current order, while TLS_ECDHE_RSA_WITH_AES_128_CBC_SHA stays
            // where it was.
            var ret1 = new List<string>();
            foreach (var r in ret)
                if ((r.EndsWith("_SHA") || r.Contains("_SHA_")) && !r.Contains("ECDHE"))
                    ret1.Add(r);
                else
                    ret2.Add(r);

            ret2.AddRange(ret1);

            return ret2.ToArray();
        }

        /// <param name="server">true for the server side, false for the client side</param>
        public static Nullable<bool> IsProtocolEnabled(string protocol, bool server)
        {

            // Returns the Enabled value when present (nonzero means true), otherwise true only
            // when DisabledByDefault is 0, and null when the protocol or side key is missing or
            // neither value decides; EnableProtocols treats null as differing from both settings.
            using (var protocolsKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\SecurityProviders\SCHANNEL\Protocols", false))
            using (var protocolKey = protocolsKey.OpenSubKey(protocol, false))
            {
                if (protocolKey == null)
                    return null;

                using (var sideKey = protocolKey.OpenSubKey(server ? "Server" : "Client", false))
                {
                    if (sideKey != null)
                    {
                        // null means not added because windows defaults
                        var enabled = (int?)(sideKey.GetValue("Enabled"));
                        if (!enabled.HasValue)
                        {
                            var dis = (int?)(sideKey.GetValue("DisabledByDefault"));
                            if (dis.HasValue && dis.Value == 0)
                                return true;
                        }
                        else
                            return enabled.Value != 0;
                    }
                }
            }

            return null;
        }

        public static string[] GetKnownProtocols()
        {
            // Names are SCHANNEL Protocols subkey names; TLS 1.3 is not listed, so EnableProtocols
            // never writes it.
            return "PCT 1.0;SSL 2.0;SSL 3.0;TLS 1.0;TLS 1.1;TLS 1.2".Split(';');
        }

        public static void RefreshSecur32()
        {
            secur32WrapperControl(Secure32Command.Refresh);
        }

        private static int secur32WrapperControl(Secure32Command command)
        {
            return NativeMethods.WrapperControl((int)command);
        }

        /// <summary>
        /// Enable and Disable Cipher Suites.
        /// </summary>
        public static void AddSuite(string name, int position)
        {
            // Position goes to the native call unchanged; EnableCryptoSuites passes -1, which as
            // uint is 0xFFFFFFFF, the CRYPT_PRIORITY_BOTTOM value that appends the suite at the
            // end.
            NativeMethods.BCryptAddContextFunction(
                    1 /* CRYPT_LOCAL */,
                    "SSL",
                    (uint)TlsCryptoConfig.InterfaceId.NCRYPT_SCHANNEL_INTERFACE,
                    name,
                    (uint)position);
        }

        public static void RemoveSuite(string name)
        {
            // Removing a suite that is not in the list is a no-op: STATUS_NOT_FOUND is swallowed
            // whether it surfaces as Win32Exception or COMException, and other errors propagate.
            try
            {
                NativeMethods.BCryptRemoveContextFunction(
                        1 /* CRYPT_LOCAL */,
                        "SSL",
                        (uint)TlsCryptoConfig.InterfaceId.NCRYPT_SCHANNEL_INTERFACE,
                        name);
            }
            catch (Win32Exception winex) when (winex.NativeErrorCode == STATUS_NOT_FOUND)
            {
            }
            catch (System.Runtime.InteropServices.COMException comex) when (comex.HResult == STATUS_NOT_FOUND)
            {
            }
        }

        private const int STATUS_NOT_FOUND = unchecked((int)0xC0000225);

        public static string[] GetKnownSuites()
        {
            // Subkey 00010002 matches the NCRYPT_SCHANNEL_INTERFACE value; its subkey names are
            // the suites the local default context knows, enabled or not.
            using (var localDefaultKey = Registry.LocalMachine.OpenSubKey(
                    @"SYSTEM\CurrentControlSet\Control\Cryptography\Configuration\Local\Default\00010002", false))
            {
                return localDefaultKey.GetSubKeyNames();
            }
        }

        /// <summary>
        /// Returns the enabled suites in their configured order.
        /// </summary>
        public static string[] GetEnabledSuites()
        {
            var r = new List<string>();

            uint pdwFunctionCount = 0;
            IntPtr ppBuffer = IntPtr.Zero;
            // The native call allocates the buffer and writes a CRYPT_CONTEXT_FUNCTIONS header
            // into it; BCryptFreeBuffer may run only after the strings below are copied out.
            NativeMethods.BCryptEnumContextFunctions(
                    1 /* CRYPT_LOCAL */,
                    "SSL",
                    (uint)TlsCryptoConfig.InterfaceId.NCRYPT_SCHANNEL_INTERFACE,
                    ref pdwFunctionCount, ref ppBuffer);

            var list = (NativeMethods.CRYPT_CONTEXT_FUNCTIONS)Marshal.PtrToStructure(ppBuffer, typeof(NativeMethods.CRYPT_CONTEXT_FUNCTIONS));
            for (int i = 0; i < (long)list.cFunctions; i++)
            {
                // rgpszFunctions is an array of cFunctions pointers to UTF-16 strings; element i
                // sits IntPtr.Size * i bytes from its start.
                var ptr = Marshal.ReadIntPtr(new IntPtr(list.rgpszFunctions.ToInt64() + IntPtr.Size * i));
                r.Add(Marshal.PtrToStringUni(ptr));
            }

            NativeMethods.BCryptFreeBuffer(ppBuffer);
            return r.ToArray();
        }

        /// <summary>
        ///     GetSuiteFromSslStream use reflections to determine the negotiated cipher suites
        /// </summary>
        /// <param name="ssl">Ssl Stream for the callback</param>
        /// <returns>The negotiated cipher suites or null</returns>
        public static string GetSuiteFromSslStream(SslStream ssl)
        {
            try
            {
                // Walks the private field chain _SslState, _Context, m_SecurityContext and _handle
                // to reach the SSPI context handle; any missing field or null value returns null,
                // and the catch below turns every other failure into null as well.
                var sslStateInfo = ssl.GetType().GetField("_SslState",
                    BindingFlags.Instance |
                    BindingFlags.NonPublic |
                    BindingFlags.IgnoreCase);
                if (sslStateInfo == null)
                    return null;

                var sslState = sslStateInfo.GetValue(ssl);

                // check for null
                if (sslState == null)
                    return null;

                var contextInfo = sslState.GetType().GetField("_Context",
                    BindingFlags.Instance |
                    BindingFlags.NonPublic |
                    BindingFlags.IgnoreCase);
                if (contextInfo == null)
                    return null;

                var context = contextInfo.GetValue(sslState);

                // check for null
                if (context == null)
                    return null;

                //m_SecurityContext
                var securityContextInfo = context.GetType().GetField("m_SecurityContext",
                    BindingFlags.Instance |
                    BindingFlags.NonPublic |
                    BindingFlags.IgnoreCase);
                if (securityContextInfo == null)
                    return null;

                var securityContext = securityContextInfo.GetValue(context);

                // check for null
                if (securityContext == null)
                    return null;

                // _handle
                var handleInfo = securityContext.GetType().GetField("_handle",
                    BindingFlags.Instance |
                    BindingFlags.NonPublic |
                    BindingFlags.IgnoreCase);
                if (handleInfo == null)
                    return null;

                var handle = handleInfo.GetValue(securityContext);

                // check for null
                if (handle == null)
                    return null;

                // HandleHi and HandleLo are copied into a native SSPIHandle so
                // QueryContextAttributes runs against the stream's own security context.
                var h = new NativeMethods.SSPIHandle();
                h.HandleHi = (IntPtr)handle.GetType().GetField("HandleHi",
                        BindingFlags.Instance |
                        BindingFlags.NonPublic |
                        BindingFlags.IgnoreCase)
                    .GetValue(handle);
                h.HandleLo = (IntPtr)handle.GetType().GetField("HandleLo",
                        BindingFlags.Instance |
                        BindingFlags.NonPublic |
                        BindingFlags.IgnoreCase)
                    .GetValue(handle);

                var c = new NativeMethods.SecPkgContext_CipherInfo();
                // The cipher-info structure is versioned, so dwVersion is set before the query
                // fills szCipherSuite.
                c.dwVersion = 1;
                NativeMethods.QueryContextAttributes(ref h, 100 /* SECPKG_ATTR_CIPHER_INFO */, ref c);
                return c.szCipherSuite;
            }
            catch
            {
                return null;
            }
        }

        public static void EnableCryptoSuites(IEnumerable<string> data)
        {
            // Leaves the configuration alone when the new list equals the enabled list element by
            // element in the same order; otherwise it removes every enabled suite and appends the
            // new ones at the bottom, so the final order is the order of data. Between the two
            // loops the local suite list is empty or partial.
            var list = new List<string>(data);
            var current = GetEnabledSuites();

            var eq = true;
            if (list.Count != current.Length)
                eq = false;
            else
                for (var i = 0; i < current.Length; i++)
                    if (list[i] != current[i])
                        eq = false;

            if (eq)
                return;
            foreach (var rem in current)
                TlsCryptoConfig.RemoveSuite(rem);
            foreach (var suite in list)
                TlsCryptoConfig.AddSuite(suite, -1);
        }

        /// <summary>
        /// Checks every known protocol on client and server side and writes both registry values
        /// only where the current state differs from check; a side with no setting reads as null
        /// and is always written. Returns whether any write happened.
        /// </summary>
        public static bool EnableProtocols(Predicate<string> check)
        {
            var changed = false;
            foreach (var proto in GetKnownProtocols())
            {
                var enable = check(proto);
                foreach (var server in new bool[] { false, true })
                {
                    var p = IsProtocolEnabled(proto, server);
                    if (p != enable)
                    {
                        EnableProtocol(proto, server, enable);
                        changed = true;
                    }
                }
            }
            return changed;
        }

        /// <summary>
        /// Maps each set SecurityProtocolType flag to the SslProtocols flag of the same value;
        /// HasFlag requires all bits of a flag, so 0 (SystemDefault) yields None.
        /// </summary>
        public static SslProtocols ConvertSslProtocols(SecurityProtocolType securityProtocol)
        {
            var ret = SslProtocols.None;
            if (securityProtocol.HasFlag(SecurityProtocolType.Tls))
                ret |= SslProtocols.Tls;
            if (securityProtocol.HasFlag(SecurityProtocolType.Tls11))
                ret |= SslProtocols.Tls11;
            if (securityProtocol.HasFlag(SecurityProtocolType.Tls12))
                ret |= SslProtocols.Tls12;
            // TLS 1.3
            if (securityProtocol.HasFlag((SecurityProtocolType)0x3000))
                ret |= (SslProtocols)0x3000;
            if (securityProtocol.HasFlag(SecurityProtocolType.Ssl3))
                ret |= SslProtocols.Ssl3;
            return ret;
        }
    }
}
