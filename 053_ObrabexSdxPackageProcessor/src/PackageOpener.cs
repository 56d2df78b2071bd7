/*
 * Turns a package stream into a verified IContainerReader. It first obtains media access by one of
 * three routes: offline with a password, anonymously, or through the signed-in session.
 * OpenContainer rejects UDF containers, reads the header through the context, and tries each
 * access route in that order. After that it rewinds the stream and verifies integrity. Access
 * failures become PackageOpenerException with a reason, and any required policy notes and
 * restrictions are written back into the context so the caller can retry. Progress is reported
 * through State.
 */
using System;
using System.IO;
using System.Net;
using Obrabex.Libraries.SessionManagement;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Sdx.PackageProcessor
{
  public class PackageOpener
  {
    /// <summary>
    /// Static and shared by all instances; OpenContainer resolves IPackagerServices from it, so it
    /// must be assigned before any open.
    /// </summary>
    public static CommonServiceLocator.IServiceLocator ServiceLocator { get; set; }
    readonly IEsiSession _session;
    ContainerOpenState _state;

#region -  Constructors  -

    public PackageOpener( IEsiSession session ) { this._session = session; }

#endregion

#region -  Methods  -

    bool IsSignedIn() { return this._session.SessionStatus().IsSignedIn; }

    /// <summary>
    /// Reads the last 16 bytes and compares the first eight of them, as a UInt64, with a fixed
    /// marker value. Streams shorter than 16 bytes never match. The position is left at the end of
    /// the stream.
    /// </summary>
    static bool IsUdfContainerType( Stream stream )
    {
      if ( stream.Length >= 16 )
      {
        var buffer = new byte[16];
        stream.Seek( -16, SeekOrigin.End );
        stream.Read( buffer, 0, 16 );
        var value = BitConverter.ToUInt64( buffer, 0 );
        return value == 0x6567726573733031;
      }
      return false;
    }

    public IContainerReader OpenContainer( Stream stream, OpenPackageContext context )
    {
      State = ContainerOpenState.Starting;
      if ( IsUdfContainerType( stream ) )
        throw new PackageOpenerException( PackageOpenExceptionReason.PackageNotSupported, "UDF container type not supported" );
      try
      {
        context.ReadInformation( stream );
        MediaAccessInfo access     = null;
        // new Guid(byte[]) needs exactly 16 bytes of CustomData; any other length throws an
        // ArgumentException before any access attempt.
        var             attributes = new MediaAccessRequest
                                     {
                                       MediaId           = context.MediaId,
                                       AcceptedPolicyIds = context.AcceptedPolicyNotes,
                                       PacketId          = new Guid( context.CustomData ),
                                       PacketData        = context.PackageData
                                     };
        var services = ServiceLocator.GetInstance<IPackagerServices>();
        // Offline access is tried only when a password was supplied.
        if ( context.OfflinePassword != null )
          access = AttemptOfflineAccess( context );

        // Anonymous access runs even after an offline success and replaces its result.
        if ( context.AttemptAnonymousAccess )
        {
          State  = ContainerOpenState.AccessingAnonymous;
          access = services.AccessPackage( attributes, true );
        }

        // Authenticated access is the fallback only when no route has produced access yet; without
        // a session it fails with NotSignedIn.
        if ( access == null )
        {
          if ( !IsSignedIn() )
            throw new PackageOpenerException( PackageOpenExceptionReason.NotSignedIn, "Not signed in" );
          State  = ContainerOpenState.AccessingAuthenticated;
          access = services.AccessPackage( attributes, false );
        }
        State = ContainerOpenState.VerifyingContainer;
        // ReadInformation leaves the stream after the header, so the reader must start from the
        // beginning.
        stream.Seek( 0, SeekOrigin.Begin );
        var reader = new ContainerReader( stream, access );
        reader.VerifyIntegrity();
        return reader;
      }
      catch(AccessDeniedException ex)
      {
        // For AuthenticationRequired or MaximumTotalAccessReached, the notes to accept are
        // downloaded and stored in the context with the restrictions. Any other denial is rethrown
        // unchanged. Offline denials arrive already wrapped, so they pass through.
        if(ex.Reason == AccessDenialReason.AuthenticationRequired || ex.Reason == AccessDenialReason.MaximumTotalAccessReached)
        {
          context.RequiredPolicyNotes = GetRequiredPolicyNotes(context.MediaId, ex.RequiredPolicyNotes);
          context.RestrictionList = ex.RestrictionList;
          throw new PackageOpenerException(PackageOpenExceptionReason.RequiresPolicyNotes, "policy note required", ex);
        }
        else
        {
          throw;
        }
      }
      catch( WebException webEx )
      {
        // When the header carried offline information, a network failure asks for an offline
        // password instead of reporting a connection error.
        if ( !context.OfflineInformation.IsEmpty )
          throw new PackageOpenerException( PackageOpenExceptionReason.RequestOfflinePassword, "Offline password required", webEx );
        throw new PackageOpenerException( PackageOpenExceptionReason.UnableToConnect,
                                         "Unable to contact Switch server. Please check your Internet connection",
                                         webEx );
      }
    }

    /// <summary>
    /// Any failure while fetching the notes is wrapped as PolicyNoteDownloadFailed and replaces the
    /// original access denial.
    /// </summary>
    PolicyNote[] GetRequiredPolicyNotes( MediaId mediaId, string[] requiredIds )
    {
      try
      {
        State = ContainerOpenState.DownloadingPolicyNotes;
        return this._session.Services()
                   .GetPolicyNotes( mediaId, requiredIds );
      }
      catch ( Exception e )
      {
        throw new PackageOpenerException( PackageOpenExceptionReason.PolicyNoteDownloadFailed, "Failed to download policy notes", e );
      }
    }

    /// <summary>
    /// Maps offline denials to opener reasons; any reason not listed, including a wrong password,
    /// becomes InvalidPassword.
    /// </summary>
    MediaAccessInfo AttemptOfflineAccess( OpenPackageContext context )
    {
      try
      {
        return context.OfflineInformation.AccessOffline( context.OfflinePassword, context.AcceptedPolicyNotes );
      }
      catch( AccessDeniedException ex)
      {
        if(ex.Reason == AccessDenialReason.AuthenticationRequired || ex.Reason == AccessDenialReason.MaximumTotalAccessReached)
        {
          context.RequiredPolicyNotes = context.OfflineInformation.GetPolicyNotes(ex.RequiredPolicyNotes);
          context.RestrictionList = ex.RestrictionList;
          throw new PackageOpenerException(PackageOpenExceptionReason.RequiresPolicyNotes, "policy note required", ex);
        }
        else if(ex.Reason == AccessDenialReason.MediumExpired)
        {
          throw new PackageOpenerException(PackageOpenExceptionReason.Expired, "Package has expired", ex);
        }
        else if(ex.Reason == AccessDenialReason.MediumNotYetValid)
        {
          throw new PackageOpenerException(PackageOpenExceptionReason.NotYetValid, "package is not yet valid", ex);
        }
        else
        {
          throw new PackageOpenerException(PackageOpenExceptionReason.InvalidPassword, "Invalid offline password entered", ex);
        }

      }
    }

#endregion

#region -  Events  -

    public event EventHandler StateChanged;

    void OnStateChanged( EventArgs args )
    {
      StateChanged?.Invoke( this, args );
    }

#endregion

#region -  Properties  -

    /// <summary>
    /// StateChanged fires only on an actual change, so setting the same state twice raises one
    /// event.
    /// </summary>
    public ContainerOpenState State
    {
      get { return this._state; }
      set
      {
        if ( this._state != value )
        {
          this._state = value;
          OnStateChanged( EventArgs.Empty );
        }
      }
    }

#endregion
  }
}
