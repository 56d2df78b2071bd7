/*
 * Declares the Windows native crypto entry points and their data layouts from bcrypt, secur32,
 * crypt32, advapi32 and kernel32 for the rest of the library. The calls fall into four groups:
 * algorithm and context-function enumeration, TLS cipher information for an SSPI handle, PBKDF2
 * key derivation, and in-memory or data protection with buffer zeroing. Callers fill the structs,
 * pass them by reference and then read the results. Imports marked PreserveSig = false raise a
 * failing native status as an exception. Those marked SetLastError = true leave the error for
 * Marshal.GetLastWin32Error after a false or failing result.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

namespace Obrabex.Common.Crypto
{
	/// <summary>
	/// Values for the table and position arguments of the BCrypt context-function calls.
	/// CRYPT_LOCAL and CRYPT_DOMAIN select the table. CRYPT_PRIORITY_TOP and CRYPT_PRIORITY_BOTTOM
	/// place a function first or last when it is added.
	/// </summary>
	internal class NativeConstants
	{
		internal const int CRYPT_LOCAL = 1;

		internal const int CRYPT_DOMAIN = 2;

		internal const int CRYPT_PRIORITY_TOP = 0;

		internal const int CRYPT_PRIORITY_BOTTOM = -1;
	}

	internal class NativeMethods
	{
		// ReSharper disable InconsistentNaming
		// https://docs.microsoft.com/en-au/windows/win32/api/bcrypt/ns-bcrypt-bcrypt_algorithm_identifier
		internal struct BCRYPT_ALGORITHM_IDENTIFIER
		{
			/// <summary>
			/// One entry of the array that BCryptEnumAlgorithms returns through ppAlgList. That
			/// array must be released with BCryptFreeBuffer after the entries are read.
			/// </summary>
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pszName;

			public uint dwClass;

			public uint dwFlags;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct CRYPTPROTECT_PROMPTSTRUCT
		{
			/// <summary>
			/// Must be set to the marshaled size of this struct before it is passed to
			/// CryptProtectData or CryptUnprotectData.
			/// </summary>
			public int cbSize;

			public int dwPromptFlags;

			public IntPtr hwndApp;

			public string szPrompt;
		}

		internal struct CRYPT_CONTEXT_FUNCTIONS
		{
			/// <summary>
			/// Number of string pointers at rgpszFunctions. The whole buffer comes back from
			/// BCryptEnumContextFunctions and is freed with BCryptFreeBuffer.
			/// </summary>
			public uint cFunctions;

			public IntPtr rgpszFunctions;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct DATA_BLOB
		{
			/// <summary>
			/// Byte count of the block at pbData. A wrong value makes the native side read or write
			/// past the real buffer.
			/// </summary>
			public int cbData;

			public IntPtr pbData;
		}

		/// <summary>
		/// Two pointer-sized words with no padding, matching the native SSPI handle layout that
		/// QueryContextAttributes expects.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		internal struct SSPIHandle
		{
			public IntPtr HandleHi;

			public IntPtr HandleLo;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct SecPkgContext_CipherInfo
		{
			public uint dwVersion;

			public uint dwProtocol;

			public uint dwCipherSuite;

			public uint dwBaseCipherSuite;

			/// <summary>
			/// Inline fixed array of 64 UTF-16 characters, so every string field here keeps the
			/// native struct size fixed.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string szCipherSuite;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string szCipher;

			public uint dwCipherLen;

			public uint dwCipherBlockLen;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string szHash;

			public uint dwHashLen;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string szExchange;

			public uint dwMinExchangeLen;

			public uint dwMaxExchangeLen;

			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			public string szCertificate;

			public uint dwKeyType;
		}

		/// <summary>
		/// Block size in bytes, 16 when CryptoFactory.IsMono is true and 8 otherwise. It is static
		/// rather than const because it is computed once at type initialisation. Buffers passed to
		/// RtlEncryptMemory or RtlDecryptMemory have to be a multiple of this size.
		/// </summary>
		internal static int RTL_ENCRYPT_MEMORY_SIZE = CryptoFactory.IsMono ? 16 : 8;
        
		private const string BCrypt = "bcrypt.dll";

		/// <summary>
		/// Flag for BCryptOpenAlgorithmProvider. PBKDF2 needs its hPrf handle opened with this flag
		/// so the hash works as an HMAC.
		/// </summary>
		internal const int BCRYPT_ALG_HANDLE_HMAC_FLAG = 8;

		internal const uint RTL_ENCRYPT_OPTION_NONE = 0u;

		internal const uint RTL_ENCRYPT_OPTION_CROSS_PROCESS = 1u;

		internal const uint RTL_ENCRYPT_OPTION_SAME_LOGON = 2u;

		internal const int CRYPTPROTECT_UI_FORBIDDEN = 1;

		internal const int CRYPTPROTECT_LOCAL_MACHINE = 4;

		[DllImport(BCrypt, PreserveSig = false)]
		public static extern void BCryptEnumAlgorithms(uint dwAlgOperations, out uint pAlgCount, ref IntPtr ppAlgList, uint dwFlags);

		[DllImport(BCrypt)]
		public static extern void BCryptFreeBuffer([In] IntPtr pvBuffer);

		[DllImport(BCrypt, PreserveSig = false)]
		public static extern void BCryptEnumContextFunctions(uint dwTable, [In][MarshalAs(UnmanagedType.LPWStr)] string pszContext, uint dwInterface, ref uint pcbBuffer, ref IntPtr ppBuffer);

		[DllImport(BCrypt, PreserveSig = false)]
		public static extern void BCryptAddContextFunction(uint dwTable, [In][MarshalAs(UnmanagedType.LPWStr)] string pszContext, uint dwInterface, [In][MarshalAs(UnmanagedType.LPWStr)] string pszFunction, uint dwPosition);

		[DllImport(BCrypt, PreserveSig = false)]
		public static extern void BCryptRemoveContextFunction(uint dwTable, [In][MarshalAs(UnmanagedType.LPWStr)] string pszContext, uint dwInterface, [In][MarshalAs(UnmanagedType.LPWStr)] string pszFunction);

		[DllImport("secur32.dll", CharSet = CharSet.Auto)]
		public static extern int WrapperControl(int command);

		[DllImport("secur32.dll", PreserveSig = false)]
		public static extern void QueryContextAttributes(ref SSPIHandle phCredential, int ulAttribute, ref SecPkgContext_CipherInfo pBuffer);

		/// <summary>
		/// Returns an NTSTATUS, where 0 means success. cbPassword, cbSalt and cbDerivedKey must not
		/// exceed the lengths of their arrays.
		/// </summary>
		[DllImport("bcrypt.dll", ExactSpelling = false, CharSet = CharSet.Unicode)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		internal static extern int BCryptDeriveKeyPBKDF2(
			SafeBCryptAlgorithmHandle hPrf, 
			byte[] pbPassword, 
			int cbPassword, 
			byte[] pbSalt, 
			int cbSalt, 
			long cIterations, 
			byte[] derivedKey, 
			int cbDerivedKey, 
			int dwFlags);
        
		[DllImport("bcrypt.dll", ExactSpelling = true)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		public static extern int BCryptCloseAlgorithmProvider(IntPtr hAlgorithm, int flags);

		[DllImport("bcrypt.dll", CharSet = CharSet.Unicode, ExactSpelling = false)]
		[DefaultDllImportSearchPaths(DllImportSearchPath.System32)]
		internal static extern int BCryptOpenAlgorithmProvider(
			out SafeBCryptAlgorithmHandle phAlgorithm, 
			string pszAlgId, 
			string pszImplementation, 
			int dwFlags);

		[DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern bool CryptProtectMemory(byte[] pData, uint cbData, uint dwFlags);

		[DllImport("crypt32.dll", SetLastError = true, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
		[SuppressUnmanagedCodeSecurity]
		internal static extern bool CryptUnprotectMemory(byte[] pData, uint cbData, uint dwFlags);

		[DllImport("advapi32.dll", EntryPoint = "SystemFunction041", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern int RtlDecryptMemory([In][Out] IntPtr pDataIn, [In] uint cbDataIn, [In] uint dwFlags);

		/// <summary>
		/// Encrypts the block in place and returns an NTSTATUS. Pass a nonzero result to
		/// LsaNtStatusToWinError to get a Win32 error code.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "SystemFunction040", CharSet = CharSet.Unicode, SetLastError = true)]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		internal static extern int RtlEncryptMemory(
			[In][Out] IntPtr pDataIn,
			[In] uint cbDataIn,
			[In] uint dwFlags);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern int LsaNtStatusToWinError([In] int status);

		/// <summary>
		/// Size in bytes of a global memory handle. A zero result means failure, and the reason can
		/// be read from the last Win32 error.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		internal static extern UIntPtr GlobalSize([In] IntPtr handle);

		[DllImport("Crypt32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern bool CryptProtectData(
			ref DATA_BLOB pDataIn, 
			string szDataDescr, 
			ref DATA_BLOB pOptionalEntropy, 
			IntPtr pvReserved,
			ref CRYPTPROTECT_PROMPTSTRUCT pPromptStruct, 
			int dwFlags, 
			ref DATA_BLOB pDataOut);

		[DllImport("Crypt32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		internal static extern bool CryptUnprotectData(
			ref DATA_BLOB pDataIn, 
			IntPtr szDataDescr, 
			ref DATA_BLOB pOptionalEntropy, 
			IntPtr pvReserved,
			ref CRYPTPROTECT_PROMPTSTRUCT pPromptStruct, 
			int dwFlags, 
			ref DATA_BLOB pDataOut);

		/// <summary>
		/// Clears length bytes at handle, typically to wipe plaintext or key material once it is no
		/// longer needed.
		/// </summary>
		[DllImport("kernel32.dll", EntryPoint = "RtlZeroMemory", SetLastError = true)]
		[SuppressUnmanagedCodeSecurity]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		internal static extern void ZeroMemory(IntPtr handle, uint length);

		// ReSharper restore InconsistentNaming
	}
}
