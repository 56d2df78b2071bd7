using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Obrabex.Sdx.Container
{
	/// <summary>NTFS alternative data streams of files on disk.</summary>
	public static class AlternativeDataStreams
	{
		/// <summary>Marks a file as coming from the Internet zone (Zone.Identifier stream); Windows only.</summary>
		public static void CreateInternetZone(string path)
		{
			// Other platforms have no alternative data streams, so nothing is marked and nothing
			// fails.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
				return;
			// The ":Zone.Identifier" suffix names the stream; CREATE_ALWAYS replaces an existing
			// mark, and share mode 0 keeps others out while writing.
			using (SafeFileHandle handle = CreateFile(path + ":Zone.Identifier", 0x40000000 /* GENERIC_WRITE */, 0, IntPtr.Zero, 2 /* CREATE_ALWAYS */, 0, IntPtr.Zero))
			{
				// SetLastError on the import is what makes GetLastWin32Error report this call's
				// error.
				if (handle.IsInvalid)
					throw new Win32Exception(Marshal.GetLastWin32Error());
				using (var fs = new FileStream(handle, FileAccess.Write))
				{
					// Zone 3 is the Internet zone, so Windows treats the file as downloaded.
					byte[] data = Encoding.ASCII.GetBytes("[ZoneTransfer]\r\nZoneId=3\r\n");
					fs.Write(data, 0, data.Length);
				}
			}
		}

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern SafeFileHandle CreateFile(string name, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template);
	}
}
