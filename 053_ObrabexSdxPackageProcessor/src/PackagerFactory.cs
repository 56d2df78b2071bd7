/*
 * Picks the IPackager implementation for a data exchange mechanism by its type. Both file types
 * and the preset type share FilePackager, and only the web upload packager also takes the session.
 * Any other type throws InvalidOperationException.
 */
using System;

using Obrabex.Sdx.PackageProcessor.Internal;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Libraries.SessionManagement;

namespace Obrabex.Sdx.PackageProcessor
{
  public static class PackagerFactory
  {
    public static IPackager Create( IPackagerServices packagerServices, DataExchangeMechanism dem, IEsiSession session)
    {
      switch( dem.Type )
      {

        case DEMType.FilesCompress:
        case DEMType.FilesNoCompress:
        case DEMType.DEMPreset:
          return new FilePackager( packagerServices, dem );
        case DEMType.WebUploadCompress:  //Upload Package
          return new UploadPackager( packagerServices, dem, session);
        case DEMType.EmailAttachment:
          return new EmailAttachmentPackager( packagerServices, dem );
        case DEMType.PlainTextEmailPackage:
          return new PlainTextEmailPackager( packagerServices, dem );
        default:
          throw new InvalidOperationException( "No packager for DEMType: " + dem.Type.ToString() );

      }
    }
  }
}
