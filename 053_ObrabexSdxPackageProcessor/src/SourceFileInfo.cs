using System.IO;
using System.Text;
using System.Runtime.InteropServices;

namespace Obrabex.Sdx.PackageProcessor
{
  [System.Serializable]
  public class SourceFileInfo
  {
    #region Statics

    public static SourceFileInfo Create( string sourceFile )
    {
      return new SourceFileInfo( sourceFile );
    }

    /// <summary>
    /// Inverse of ToArray: UTF-8 text holding drive type, source location, cached location and file
    /// type, separated by tabs. Missing trailing fields stay null and extra fields are ignored.
    /// </summary>
    public static SourceFileInfo Load( byte[] data )
    {
      string dataString = Encoding.UTF8.GetString( data );

      var result = new SourceFileInfo();

      // A tab inside any value shifts every later field.
      string[] split = dataString.Split( '\t' );

      for ( int index = 0; index < split.Length; index++ )
      {
        switch ( index )
        {
          case 0 :
            // Parsed by enum name, so empty data or an unknown name throws.
            result.DriveType = ( DriveType ) System.Enum.Parse( typeof( DriveType ), split[index] );
            break;
          case 1:
            result.SourceLocation = split[index];
            break;
          case 2:
            result.CachedFileLocation = split[index];
            break;
          case 3:
            result.FileType = split[index];
            break;
        }
      }

      return result;
    }

#endregion

    // See Http://msdn.microsoft.com/en-us/library/bb762179(VS.85).aspx

    [StructLayout( LayoutKind.Sequential, CharSet = CharSet.Auto )]
    public class SHFILEINFO
    {
      /// <summary>
      /// Field order and sizes must match the native structure; the two strings are fixed character
      /// buffers of 260 and 80.
      /// </summary>
      public nint hIcon;
      public int iIcon;
      public uint dwAttributes;

      /// <summary>
      /// Maximum allowed path length
      /// </summary>
      [MarshalAs( UnmanagedType.ByValTStr, SizeConst = Win32.conMAX_PATH )]
      public string szDisplayName;

      /// <summary>
      /// Type name of the file
      /// </summary>
      [MarshalAs( UnmanagedType.ByValTStr, SizeConst = 80 )]
      public string szTypeName;
    };

    [System.Flags]
    enum FileInfoFlags : uint
    {
      /// <summary>
      /// Get large icon. Large icons are 32x32 pixels. If SHGFI_SYSICONINDEX is not specified, set this flag to indicate that the retrieved handle is a handle to the large Windows icon. If this flag and SHGFI_SMALLICON are both set, the function fails.
      /// </summary>
      LARGEICON = ( 0 ),

      /// <summary>
      /// Get small icon. Small icons are 16x16 pixels. If SHGFI_SYSICONINDEX is not specified set this flag to indicate that the function should retrieve the file's small icon. Also set this flag if the resulting handle is to be destroyed by using DestroyIcon.
      /// </summary>
      SMALLICON = ( 1 ),

      /// <summary>
      /// Get open icon. Icons are the same size as icons returned by using the SHGFI_LARGEICON and SHGFI_SMALLICON values. If SHGFI_SYSICONINDEX is not specified, set this value to indicate that the function should retrieve the file's open icon. If this flag is not specified, flag returns the file's default icon. Also set this flag if the resulting handle is to be destroyed by using DestroyIcon.
      /// </summary>
      OPENICON = ( 2 ),

      SHELLICONSIZE = ( 4 ),

      /// <summary>
      /// Indicates that the pszPath parameter contains the address of an ITEMIDLIST structure rather than a path name.
      /// </summary>
      PIDL = ( 8 ),
      
      /// <summary>
      /// Indicates that the function should not attempt to access the file specified by pszPath. Instead, it should copy the file attributes supplied in dwFileAttributes, and infer the other attributes, which are supplied by the SHGFI_EXETYPE, SHGFI_TYPENAME, SHGFI_ICON, SHGFI_ICONLOCATION, and SHGFI_SYSICONINDEX values in the uFlags parameter.
      /// </summary>
      USEFILEATTRIBUTES = ( 16 ),
      ADDOVERLAYS = ( 32 ), // Apply the appropriate overlays to the file's icon.The SHGFI_ICON flag must also be set.
      OVERLAYINDEX = ( 64 ), // Returns the index of the overlay icon. The value of the overlay index is returned in the upper eight bits of the iIcon member of the SHFILEINFO structure pointed to by the psfi parameter. The SHGFI_ICON flag must also be set.
      ICON = ( 256 ), // Retrieve the handle to the icon that represents the file and the index of the icon within the system image list, The handle is copied to the hIcon member of the structure specified by psfi, and the index is copied to the iIcon member.
      /// <summary>
      /// Retrieve the display name for the file. The name is returned in the szDisplayName member of the structure.
      /// </summary>
      DISPLAYNAME = ( 512 ),
      /// <summary>
      /// Retrieve the string that describes the file's type. The string is returned in the szTypeName member of the structure.
      /// </summary>
      TYPENAME = ( 1024 ),
      ATTRIBUTES = ( 2048 ), // Retrieve the item attributes. The attributes are copied to the dwAttributes member of the structure specified in the psfi parameter. These are the same attributes that are obtained from IShellFolder::GetAttributesOf.
      ICONLOCATION = ( 4096 ), // Retrieve the name of the file that contains the icon representing the file specified by pszPath, as returned by the IExtractIcon::GetIconLocation method of the file's icon handler. Also retrieve the icon index within that file. The name of the file containing the icon is copied to the szDisplayName member of the structure specified by psfi. The icon's index is copied to that structure's iIcon member.
      EXETYPE = ( 8192 ), // Retrieve the type of the executable file if pszPath identifies an executable file. The information is packed into the return value. This flag cannot be specified with any other flags.
      SYSICONINDEX = ( 16384 ), // Retrieve the index of a system image list icon. If successful, the index is copied to the iIcon member of psfi. The return value is a handle to the system image list. Only those images whose indices are successfully copied to iIcon are valid. Attempting to retrieve any other image list information is invalid.
      LINKOVERLAY = ( 32768 ), // Add the link overlay to the file's icon.The SHGFI_ICON flag must also be set.
      SELECTED = ( 65536 ), // Blend the file's icon with the system highlight color. The SHGFI_ICON (Win2k+) flag must also be set.
      ATTR_SPECIFIED = ( 131072 ), // Modify SHGFI_ATTRIBUTES to indicate that the dwAttributes member of the SHFILEINFO structure at psfi contains the specific attributes that are desired. These attributes are obtained from IShellFolder::GetAttributesOf. When this flag is specified, Shell32.dll gets the specified attributes from the file's folder and then updates the dwAttributes member with those attributes. (Win2k/IE5+)
    }

    static class Win32
    {
      public const int conMAX_PATH = 260;
      public const uint conFILE_ATTRIBUTE_DIRECTORY = 0x10;
      public const uint conFILE_ATTRIBUTE_NORMAL = 0x80;

      /// <summary>
      /// CharSet.Auto on both the import and the structure keeps their string encodings in step.
      /// </summary>
      [DllImport( "Shell32.dll", CharSet = CharSet.Auto )]
      public static extern nint SHGetFileInfo(
        string pszPath,
        int dwFileAttributes,
        [Out]
        SHFILEINFO psfi,
        int cbFileInfo,
        uint flags
      );

      [DllImport( "User32.dll" )]
      public static extern int DestroyIcon( nint hIcon );
    }


    static string GetFileType( string filename )
    {
      // Only the extension matters: USEFILEATTRIBUTES makes the shell answer from the name alone,
      // so the file need not exist. "C:\a\report.pdf" is queried as "dummy.pdf".
      string faked = "dummy" + Path.GetExtension( filename );

      var shfi = new SHFILEINFO();
      var flags = ( uint ) ( FileInfoFlags.USEFILEATTRIBUTES | FileInfoFlags.TYPENAME );

      Win32.SHGetFileInfo( faked, 0, shfi, Marshal.SizeOf( shfi ), flags );

      string result = shfi.szTypeName;

      // ICON is not requested, so hIcon is normally zero; any handle that does come back is still
      // released.
      if ( shfi.hIcon != System.IntPtr.Zero )
        Win32.DestroyIcon( shfi.hIcon );

      return result;
    }

    /// <summary>
    /// Formatter-based serialisation stores these field names, so renaming them breaks stored data.
    /// </summary>
    string _sourceFileLocation;
    string _cachedFileLocation;
    DriveType _driveType;
    string _fileType;


    public SourceFileInfo()
    {
    }

    public SourceFileInfo( string sourceFile )
    {
      _fileType = GetFileType( sourceFile );
      _sourceFileLocation = sourceFile;

      // UNC paths such as "\\server\share\f.txt" are classed as Network directly, since DriveInfo
      // does not accept them.
      if ( sourceFile.StartsWith( @"\\" ) )
      {
        _driveType = DriveType.Network;
        return;
      }

      var drive = new DriveInfo( sourceFile );

      _driveType = drive.DriveType;
    }

    public string SourceLocation
    {
      get { return _sourceFileLocation; }
      set { _sourceFileLocation = value; }
    }

    public string CachedFileLocation
    {
      get { return _cachedFileLocation; }
      set { _cachedFileLocation = value; }
    }

    public DriveType DriveType
    {
      get { return _driveType; }
      set { _driveType = value; }
    }

    public string FileType
    {
      get { return _fileType; }
      set { _fileType = value; }
    }

    /// <summary>
    /// UTF-8 bytes of ToString, in the form Load reads.
    /// </summary>
    public byte[] ToArray()
    {
      return Encoding.UTF8.GetBytes( ToString() );
    }

    public override string ToString()
    {
      // A fixed-drive file with no cached copy gives "Fixed\tC:\a.txt\t\tX" for file type X; Load
      // then reads the cached location back as an empty string, not null.
      var result = new StringBuilder();
      result.AppendFormat( "{0}\t", _driveType );
      result.Append( _sourceFileLocation );
      result.AppendFormat( "\t{0}", _cachedFileLocation );
      result.AppendFormat( "\t{0}", _fileType );
      return result.ToString();
    }
  }
}
