/*
 * Declares a dependency that updates a media id's properties and returns media information;
 * requestsToDelete defaults to null, so callers may omit it.
 */
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using System;

namespace Obrabex.Libraries.SessionRequirements
{
    public interface IRequireUpdateProperties
    {
        MediaInfo UpdateProperties(MediaId id, MediaProperties properties, Guid[] requestsToDelete = null);
    }
}
