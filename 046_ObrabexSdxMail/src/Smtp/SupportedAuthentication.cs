using System;

namespace Obrabex.Sdx.Mail.Smtp
{
    /// <summary>
    /// container for bitmask of supported types
    /// </summary>
    [Flags]
    internal enum SupportedAuthentication
    {
        /// <summary>
        /// none are supported
        /// </summary>
        None = 0,
        /// <summary>
        /// LOGIN supported (used with Exchange)
        /// </summary>
        Login = 0x01,
        /// <summary>
        /// NTLM supported (used with Exchange)
        /// </summary>
        NTLM = 0x02,
        /// <summary>
        /// GSSAPI supported (Kerberos)
        /// </summary>
        GSSAPI = 0x04,
        /// <summary>
        /// DIGEST-MD5 supported (AKA Wdigest from Windows NT)
        /// </summary>
        WDIGEST = 0x08,
        /// <summary>
        /// PLAIN supported
        /// </summary>
        Plain = 0x10,
        /// <summary>
        /// CRAM-MD5 supported
        /// </summary>
        CramMD5 = 0x20
    }
}
