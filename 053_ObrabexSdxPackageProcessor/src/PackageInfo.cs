using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

using Obrabex.Libraries.SessionManagement;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.Extensions;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.Container;

using Obrabex.Common.Crypto;

namespace Obrabex.Sdx.PackageProcessor
{
  ///<summary>Contains information about a package waiting to be uploaded and flags to indicate the stage of the package upload process</summary>
  public class PackageInfo : IPackageInfo
  {
    ///<summary>Constructor</summary>
    ///<param name="container">The container that holds the media, asset and activity keys as well as container information</param>
    ///<param name="properties">The media properties of the package</param>
    ///<param name="accountInfo">The signed-in user's account details</param>
    public PackageInfo( IContainer container, MediaProperties properties, IRequireUserAccountInfo accountInfo )
    {
      // _accountInfo is not null-checked; only GetOfflineData uses it.
      this._accountInfo = accountInfo;
      this.Container = container ?? throw new ArgumentNullException( "container" );
      this.Properties = properties ?? throw new ArgumentNullException( "properties" );
      // Contents starts empty; UpdateContents and GetOfflineData fill it in.
      this.Contents = new MediaContents();
    }
    public static CommonServiceLocator.IServiceLocator Locator { get; set; }
    
    ///<summary>Gets the File Nodes count from the Container</summary>
    ///<returns>A the number of File Nodes inside the container</returns>
    public int GetFileNodeCount()
    {
      // Counted once and cached, so entries added to Container afterwards are not reflected in
      // later calls.
      if ( !this._fileCount.HasValue )
        this._fileCount = this.Container.Root.EntriesRecursive.Count( node => node.ToFile() != null );

      return this._fileCount.Value;
    }

    public bool IsServerUpload()
    {
      // Only WebUploadCompress and FTPClientCompress count as server uploads; with no mechanism
      // set the answer is false.
      return this.DataExchangeMechanism != null
             && ( this.DataExchangeMechanism.Type == DEMType.WebUploadCompress 
              || this.DataExchangeMechanism.Type == DEMType.FTPClientCompress );
    }
    
    ///<summary>
    ///  Calculate the hashes for the upload parts and updates the Upload parts array in teh package info the correct
    ///  values
    ///</summary> 
    public void CalculateHashAndUploadParts( Action<long, long> progress )
    {
      // Part size comes only from a WebUploadCompress configuration; for every other mechanism it
      // stays null.
      long? partSize = null;
      // ContainerFile must be set, since FileInfo throws on null.
      var file = new FileInfo( this.ContainerFile );

      if(this.DataExchangeMechanism == null)
      {
        throw new InvalidOperationException( "Data Exchange mechanism not set" );
      }

      if( this.DataExchangeMechanism.Type == DEMType.WebUploadCompress )
      {
        var config = this.DataExchangeMechanism.Configuration as ServerUpload_DEMConfiguration;
        partSize = config.UploadPartSize;
      }

      using( var stream = file.OpenRead() )
      {
        // Progress receives the total file length and the value reported by
        // CalculateHashesAndUploadParts; a null callback is allowed.
        UploadParts = Contents.CalculateHashesAndUploadParts( stream,
                                                              DataExchangeMechanism.HashAlgorithms,
                                                              partSize,
                                                              x => progress?.Invoke( file.Length, x ) );
        stream.Close();
      }
    }
    
    public long GetContainerSize()
    {
      // Returns 0 both when no file is set and when the file does not exist yet.
      if ( !string.IsNullOrEmpty( ContainerFile ) )
      {
        var file = new FileInfo( ContainerFile );

        if ( !file.Exists )
          return 0;

        return file.Length;
      }

      return 0;
    }

    /// <summary>
    /// Set the <see cref="MediaContents"/>media file count, media label and directory hash.
    /// <param name="includeFileInfo">Adds the file info for a small package. Not to be used for server uploads</param>
    /// </summary>
    public void UpdateContents( bool includeFileInfo )
    {
      // The plain-text settings applied further down go to this copy, not to Container.
      IContainer contentsContainer = new ContainerCopier( this.Container, null ).Copy( false, true );

      Contents.MediaLabel  = contentsContainer.MediaLabel;
      // Counters restart at zero so repeated calls do not accumulate.
      Contents.FilesCount  = 0;
      Contents.TotalSize   = 0;


      // MediaSize is only updated when the container file exists; otherwise it keeps its previous
      // value.
      if ( !string.IsNullOrEmpty( ContainerFile ) && File.Exists( ContainerFile ) )
      {
        Contents.MediaSize = new FileInfo( ContainerFile ).Length;
      }
      
      var fileNodes = contentsContainer.Root.EntriesRecursive
                                               .Where( n => n is IFileNode )
                                               .Select( node => node.ToFile() );
      foreach ( var file in fileNodes )
      {
        Contents.FilesCount++;
        // A file with unknown uncompressed length adds 0 to the total.
        Contents.TotalSize += file.LengthUncompressed ?? 0;
      }

      // Null if DirectoryHash was never set.
      Contents.DirectoryHash = DirectoryHash;

      // Without a mechanism, DEMId and UploadUrl keep their previous values.
      if(this.DataExchangeMechanism != null)
      {
        Contents.DEMId = DataExchangeMechanism.Id;

        if(this.DataExchangeMechanism.Type == DEMType.WebUploadCompress)
        {
          var smConfig = this.DataExchangeMechanism.Configuration as ServerUpload_DEMConfiguration;

          if(smConfig != null)
          {
            Contents.UploadUrl = smConfig.UploadLocation.Server.UriString;
          }

        }

      }


      
      // Content and header algorithms are switched to plain text before writing, so
      // Contents.FileInfo carries the file node table without encryption.
      if ( includeFileInfo )
      {
        contentsContainer.DefaultContentsAlgorithm  = AlgorithmId.PlainText;
        contentsContainer.HeaderProtectionAlgorithm = AlgorithmId.PlainText;
        contentsContainer.KeyRetrieval              = new Internal.ContentsKeyManager( null );
        
        using ( var contentStream = new MemoryStream() )
        {
          // Write to stream for File Node Table.  This is used server-side for policy evaluation.
          contentsContainer.Write( null, contentStream, ContainerWriteOptions.WriteForServer );
          // Write data to Contents for Policy management and for triggering offline download
          Contents.FileInfo = contentStream.ToArray();
        }
      }
    }

    /// <summary>
    /// Add a single recipient to the MediaProperties recipient list
    /// </summary>
    ///<param name="recipientInfo"> The recipient to be added</param>
    public void AddRecipient( RecipientInfo recipientInfo )
    {
      // A null list is treated as empty; duplicates are not filtered, and each call replaces the
      // whole array.
      var currentList = new List<RecipientInfo>( this.Properties.RecipientList ?? new RecipientInfo[0] ) { recipientInfo };
      this.Properties.RecipientList = currentList.ToArray();
    }

    public void AddRecipient( string emailAddress )
    {
      this.AddRecipient( new RecipientInfo
                         {
                           Filter = emailAddress,
                         } );
    }

    /// <summary>Remove all recipients from the media properties</summary>
    public void ClearRecipients()
    {
      // Leaves an empty array rather than null.
      this.Properties.RecipientList = new RecipientInfo[0];
    }

    public MediaOfflineInformation GetOfflineData( Secret key )
    {
      if ( DataExchangeMechanism == null )
        throw new InvalidOperationException( "DataExchangeMechanism not set" );

      // With no offline configuration this returns null and leaves Contents.OfflineData unchanged.
      if ( DataExchangeMechanism.Offline != null )
      {
        var offlineInformation = new MediaOfflineInformation( this._accountInfo.UserAccountInfo,
                                                              DataExchangeMechanism.Offline,
                                                              MediaId,
                                                              key,
                                                              Properties );

        // Side effect: the offline data is also stored in Contents, serialised with the same key.
        Contents.OfflineData = offlineInformation.GetOfflineData()
                                                 .ToArray( key );
        return offlineInformation;
      }
      return null;
    }
    public void AddTags( IEnumerable<string> tags )
    {
      // Tags are appended as given, without FilterTag and with duplicates kept; a null sequence
      // adds nothing.
      var currentList = new List<string>( this.Properties.TagList ?? new string[0] );
      currentList.AddRange( tags ?? new string[0] );
      this.Properties.TagList = currentList.ToArray();
    }
    public MediaInfo GetMediaInfo()
    {
      var mediaInfo = new MediaInfo
                      {
                        Properties = this.Properties,
                        Contents   = this.Contents,

                      };
      // Without a mechanism, DEMId and DEMType keep the MediaInfo defaults.
      if ( DataExchangeMechanism != null )
      {
        mediaInfo.DEMId   = DataExchangeMechanism.Id;
        mediaInfo.DEMType = DataExchangeMechanism.Type;
      }
      mediaInfo.Id = MediaId;
      return mediaInfo;
    }
    public long GetTotalSize()
    {
      // Unlike GetFileNodeCount, this total is recomputed on every call.
      return Container.Root.EntriesRecursive
                      .Where( x => x.ToFile() != null )
                      .Sum( y => y.ToFile()
                                  .LengthUncompressed ?? 0 );
    }
    #region Properties

    public MediaId MediaId { get; set; }
    public UploadPart[] UploadParts { get; private set; }
    public IContainer Container { get; private set; }
    public MediaProperties Properties { get; private set; }
    public MediaContents Contents { get; private set; }
    public string ContainerFile { get; set; }
    public DataExchangeMechanism DataExchangeMechanism { get; set; }
    public HashInfo DirectoryHash { get; set; }
    public DEMApplication Application { get {return this._application;} set { this._application = value; }}
    #endregion

    #region - Private fields -

    readonly IRequireUserAccountInfo _accountInfo;
    private int? _fileCount;
    private DEMApplication _application;

    #endregion
  }
}
