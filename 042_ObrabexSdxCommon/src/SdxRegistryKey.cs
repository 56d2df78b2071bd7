/*
 * Reads typed values from the Windows registry through direct advapi32 calls. A base key wraps a
 * predefined handle that it does not own, so disposing it leaves that handle open. OpenSubKey
 * opens a read-only child key, combining the parent's view option with the access mask, and the
 * child owns and releases its own handle. GetValue first asks only for a value's type and byte
 * size, then reads again into a buffer of that size and converts the bytes by type. Dispose each
 * opened subkey.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace Obrabex.Sdx.Common
{
	public class SdxRegistryKey : IDisposable
	{
		/// <summary>
		/// Built once when the class is first used, with the default view option, and shared by all
		/// callers.
		/// </summary>
		public static SdxRegistryKey HKEY_LOCAL_MACHINE = SdxRegistryKey.OpenBaseKey(Key.HKEY_LOCAL_MACHINE);

		private const int ERROR_SUCCESS = 0;

		private SafeRegistryHandle _hKey;

		private bool _isRootKey;

		private RegistryWow64Option _wow64Options;

		[DllImport("advapi32.dll", CharSet=CharSet.Auto)]
		private static extern int RegOpenKeyEx(SafeRegistryHandle hKey, string subKey, int options, int sam, out SafeRegistryHandle result);

		[DllImport("advapi32.dll", CharSet=CharSet.Auto)]
		private static extern int RegQueryValueEx(SafeRegistryHandle hKey, string lpValueName, int[] lpReserved, ref RegistryKeyType lpType, [Out] byte[] lpData, ref int lpcbData);

		[DllImport("advapi32.dll", CharSet=CharSet.Auto)]
		internal static extern int RegQueryValueEx(SafeRegistryHandle hKey, string lpValueName, int[] lpReserved, ref RegistryKeyType lpType, StringBuilder lpData, ref int lpcbData);

		/// <summary>
		/// Returns one of two fixed access masks; OpenSubKey only requests the non-writable one.
		/// </summary>
		private static int GetKeyAccess(bool isWritable)
		{
			if (isWritable)
			{
				return 131103;
			}
			return 131097;
		}

		internal SdxRegistryKey(SafeRegistryHandle rootKey, RegistryWow64Option wow64option) : this(rootKey, true, wow64option)
		{
		}

		/// <summary>
		/// When isRootKey is true, Dispose leaves the handle untouched.
		/// </summary>
		internal SdxRegistryKey(SafeRegistryHandle root, bool isRootKey, RegistryWow64Option wow64option)
		{
			this._hKey = root;
			this._isRootKey = isRootKey;
			this._wow64Options = wow64option;
		}

		public static SdxRegistryKey OpenBaseKey(Key key)
		{
			return SdxRegistryKey.OpenBaseKey(key, RegistryWow64Option.DEFAULT);
		}

		public static SdxRegistryKey OpenBaseKey(Key key, RegistryWow64Option wow64option)
		{
			IntPtr intPtr = new IntPtr((int)key);
			// ownsHandle is false, so the SafeRegistryHandle never closes the predefined key it
			// wraps.
			return new SdxRegistryKey(new SafeRegistryHandle(intPtr, false), wow64option);
		}

		public SdxRegistryKey OpenSubKey(string name)
		{
			SafeRegistryHandle safeRegistryHandle = null;
			int error = SdxRegistryKey.RegOpenKeyEx(this._hKey, name, 0, SdxRegistryKey.GetKeyAccess(false) | (int)this._wow64Options, out safeRegistryHandle);
			if (error == 0 && !safeRegistryHandle.IsInvalid)
			{
				return new SdxRegistryKey(safeRegistryHandle, false, this._wow64Options);
			}
			// Only these two error codes become a SecurityException; any other failure returns
			// null, so callers must check for null.
			if (error == 5 || error == 1346)
			{
				throw new SecurityException("Invalid security permissions");
			}
			return null;
		}

		public bool GetValueAsBool(string name, bool defaultValue)
		{
			// The default is passed as 0 or 1 so that a missing value still parses back into a
			// boolean.
			object value = this.GetValue(name, Convert.ToInt32(defaultValue));
			int number;
			// A Dword of 5 gives "5", then 5, then true; a non-numeric string or a byte array
			// fails to parse and yields defaultValue.
			if (value != null && int.TryParse(value.ToString(), out number))
			{
				return Convert.ToBoolean(number);
			}
			return defaultValue;
		}

		public object GetValue(string name)
		{
			return this.GetValue(name, null);
		}

		public object GetValue(string name, object defaultValue)
		{
			RegistryKeyType registryKeyType = RegistryKeyType.None;
			int size = 0;
			// Passing a null buffer makes this call report only the type and the required size in
			// bytes.
			int error = SdxRegistryKey.RegQueryValueEx(this._hKey, name, null, ref registryKeyType, (byte[])null, ref size);
			if (error != 0)
			{
				return defaultValue;
			}
			switch (registryKeyType)
			{
			case RegistryKeyType.Dword:
			{
				byte[] data = new byte[size];
				SdxRegistryKey.RegQueryValueEx(this._hKey, name, null, ref registryKeyType, data, ref size);
				return BitConverter.ToInt32(data, 0);
			}
			case RegistryKeyType.String:
			case RegistryKeyType.ExpandedString:
			{
				// The size is in bytes and each UTF-16 character takes two, so 12 bytes give a
				// capacity of 6 characters.
				StringBuilder stringBuilder = new StringBuilder(size / 2);
				SdxRegistryKey.RegQueryValueEx(this._hKey, name, null, ref registryKeyType, stringBuilder, ref size);
				return stringBuilder.ToString();
			}
			case RegistryKeyType.MultiString:
			{
				byte[] data = new byte[size];
				SdxRegistryKey.RegQueryValueEx(this._hKey, name, null, ref registryKeyType, data, ref size);
				// Returns a single string with the NUL separators still in it, not an array.
				return this.ReadMultiStringArray(data);
			}
			case RegistryKeyType.Binary:
			case RegistryKeyType.Dword_BigEndian:
			{
				byte[] data = new byte[size];
				SdxRegistryKey.RegQueryValueEx(this._hKey, name, null, ref registryKeyType, data, ref size);
				return data;
			}
			// Any other value type returns null, not defaultValue.
			default:
				return null;
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			// Root keys are skipped, and setting the handle to null makes a second Dispose call do
			// nothing.
			if (this._hKey != null && !this._isRootKey)
			{
				this._hKey.Dispose();
				this._hKey = null;
			}
		}

		private void ThrowIfDisposed()
		{
			if (this._hKey == null)
			{
				throw new ObjectDisposedException("RegistryKey");
			}
		}

		private string ReadMultiStringArray(byte[] data)
		{
			using (StreamReader streamReader = new StreamReader(new MemoryStream(data), Encoding.Unicode))
			{
				return streamReader.ReadToEnd();
			}
		}
	}
}
