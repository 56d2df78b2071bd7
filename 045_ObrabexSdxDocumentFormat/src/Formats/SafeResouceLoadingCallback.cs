using System;
using System.Linq;
using System.Net.NetworkInformation;

using Aspose.Words.Loading;

namespace Obrabex.Sdx.DocumentFormat.Formats
{
    /// <summary>
    /// A resource loading callback that controls the loading of IMG src paths
    /// </summary>
    public class SafeResouceLoadingCallback : IResourceLoadingCallback
    {
        /// <summary>
        /// Allow-list by URI prefix: only MIME part references (mid:, cid:) and PNG, JPEG or GIF
        /// data URIs load; anything else, including remote and file paths, is skipped.
        /// </summary>
        public ResourceLoadingAction ResourceLoading(ResourceLoadingArgs args)
        {
            string uri = args.Uri;
            // Matching ignores case, so "CID:" or "Data:Image/PNG" also pass. Only the prefix is
            // checked, not the payload.
            bool knownSafeEmbeddedUri = 
                uri.StartsWith("mid:", StringComparison.OrdinalIgnoreCase) || // MIME Internal Directive https://en.wikipedia.org/wiki/MIME#Encapsulation
                uri.StartsWith("cid:", StringComparison.OrdinalIgnoreCase) || // Content ID https://en.wikipedia.org/wiki/MIME#Encapsulation
                uri.StartsWith("data:image/png", StringComparison.OrdinalIgnoreCase) || // base64 encoded PNG
                uri.StartsWith("data:image/jpeg", StringComparison.OrdinalIgnoreCase) || // base64 encoded JPG
                uri.StartsWith("data:image/gif", StringComparison.OrdinalIgnoreCase); // base64 encoded GIF
            // Default hands loading back to Aspose.Words; Skip drops the resource and conversion
            // carries on without it.
            return (knownSafeEmbeddedUri) ?
                ResourceLoadingAction.Default : // Load known safe image data
                ResourceLoadingAction.Skip; // Prevent loading all other URIs inc those from untrusted external sources
        }
    }
}
