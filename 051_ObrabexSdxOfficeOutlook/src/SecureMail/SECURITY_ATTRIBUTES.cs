using System;

namespace Obrabex.Sdx.Office.Outlook.SecureMail
{
    /// <summary>
    /// Contains the security descriptor for an object and specifies whether the handle retrieved by specifying this structure is inheritable.
    /// </summary>
    public struct SECURITY_ATTRIBUTES
    {
        /// <summary>
        /// Must be set to the size of this structure before it is passed to native code.
        /// </summary>
        public uint nLength;
        public IntPtr lpSecurityDescriptor;
        public bool bInheritHandle;
    }
}
