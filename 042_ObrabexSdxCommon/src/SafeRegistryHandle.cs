/*
 * Wraps a native registry key handle so that releasing it closes the key through RegCloseKey; zero
 * and minus one count as invalid handles.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace Obrabex.Sdx.Common
{
	class SafeRegistryHandle : SafeHandleZeroOrMinusOneIsInvalid
	{
		[DllImport("advapi32.dll")]
		static extern int RegCloseKey(IntPtr hKey);

		public SafeRegistryHandle(IntPtr handle, bool ownsHandle) : base(ownsHandle)
		{
			base.SetHandle(handle);
		}

		public SafeRegistryHandle() : base(true)
		{
		}

		protected override bool ReleaseHandle()
		{
			// RegCloseKey returns zero on success, so any other code reports the release as
			// failed.
			return RegCloseKey(handle) == 0 ? true : false;
		}
	}
}
