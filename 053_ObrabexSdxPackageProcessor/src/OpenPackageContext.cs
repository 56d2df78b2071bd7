/*
 * Holds the state for opening one package. It combines header data read once from a container
 * stream with caller-supplied credentials and accepted policy notes, and it receives the required
 * policy notes and restrictions that the opener writes back. ReadInformation must run before
 * MediaId, MediaLabel, CustomData or PackageData are read, and it caches its result. Disposing
 * releases the offline password.
 */
using System;
using System.IO;
using Obrabex.Common.Crypto;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.PackageProcessor
{
  public class OpenPackageContext : IDisposable
  {
    bool _disposed;
    bool _hasInfo;

    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    ~OpenPackageContext()
    {
      Dispose( false );
    }

    /// <summary>
    /// With disposing true the offline password Secret is disposed; the finalizer path only marks
    /// the object disposed and leaves other managed objects alone.
    /// </summary>
    protected virtual void Dispose( bool disposing )
    {
      if(_disposed)
        return;

      if (disposing)
      {
        this.OfflinePassword?.Dispose();
      }

      _disposed = true;
    }

    public void ReadInformation( Stream stream )
    {
      // An empty stream is rejected before any seek or parse.
      if ( stream.Length == 0 )
        throw new Container.ContainerCorruptedException( "This is not a valid switch container" );

      // Later calls return at once, even when a different stream is passed, so the first stream's
      // header wins.
      if ( !_hasInfo )
      {
        // Rewind first, because a caller may have left the position elsewhere, for example at the
        // end after a trailer check.
        stream.Seek( 0, SeekOrigin.Begin );
        Container.IContainer container = Container.ContainerFactory.Create();
        // Registers the shared offline-information object as the extension handler, so the header
        // read can route extension data into the instance that OfflineInformation exposes.
        container.ExtensionHandler = this._offlineInformation;
        container.Read( stream, Container.ContainerReadOptions.ReadHeaderOnly );
        this.MediaId = new MediaId
                       {
                         MediaGuid      = container.SDXParameters.MediaId,
                         OrganizationId = container.SDXParameters.OrganizationId,
                         ServerName     = container.SDXParameters.ServerName
                       };
        this.MediaLabel = container.MediaLabel;
        this.CustomData = container.CustomData;
        this.PackageData  = container.PacketData;
        _hasInfo          = true;
      }
    }

    public string[] AcceptedPolicyNotes { get; set; }
    public string[] OfflineAcceptedPolicyNotes { get; set; }
    public bool AttemptAnonymousAccess { get; set; }
    public byte[] CustomData { get; private set; }
    public byte[] PackageData { get; private set; }
    public MediaId MediaId { get; private set; }
    public string MediaLabel { get; private set; }
    public Secret OfflinePassword { get; set; }
    public int OfflinePasswordAttempt { get; set; }
    public PolicyNote[] RequiredPolicyNotes { get; set; }
    public Restriction[] RestrictionList { get; set; }

    public MediaOfflineInformation OfflineInformation
    {
      get { return _offlineInformation; }
    }

    /// <summary>
    /// Created with the context, so OfflineInformation is never null.
    /// </summary>
    readonly MediaOfflineInformation _offlineInformation = new MediaOfflineInformation();
  }
}
