/*
 * Updates a media item's properties through a service connection that is disposed once the call
 * returns or throws.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using System;

namespace Obrabex.Libraries.SessionManagement.Requires
{
    public sealed class RequireUpdateProperties : IRequireUpdateProperties
    {
        private readonly IEsiSession _esiSession;

        public RequireUpdateProperties(IEsiSession esiSession)
        {
            _esiSession = esiSession;
        }


        public MediaInfo UpdateProperties(MediaId id, MediaProperties properties, Guid[] requestsToDelete)
        {
            // Descriptions over 200 characters are cut to their first 200 on the caller's own
            // object. A 250-character text keeps characters 0 to 199, a 50-character one is
            // untouched, and null properties skip this step.
            if (properties != null && !string.IsNullOrEmpty(properties.Description))
            {
                properties.Description = properties.Description.Substring(0, properties.Description.Length > 200 ? 200 : properties.Description.Length);
            }

            using (IServiceConnection services = _esiSession.Services())
            {
                return services.UpdateProperties(id, properties, requestsToDelete);
            }
        }
    }
}
