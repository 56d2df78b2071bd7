using Obrabex.Sdx.ClientServer.CSLib;
using Obrabex.Sdx.ClientServer.CSLib.cp.v1;
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using Obrabex.Sdx.ClientServer.CommonData.Search;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Interfaces
{
    /// <summary>
    /// Interface for searching and creating media objects
    /// </summary>
    public interface IMediaInfoProvider
    {
        /// <summary>
        /// Attempts to find the MediaInfo for the media id by searching the system user's history (send, sent etc.) and destination
        /// </summary>
        /// <param name="id">The media to search for</param>
        /// <param name="components">The components of the MediaInfo to return</param>
        /// <param name="serviceConnection">The service connection to search through</param>
        /// <param name="flags">Search flags</param>
        /// <returns>Returns MediaInfo.</returns>
        Sdx.ClientServer.CSLib.cp.v1.MediaInfo FindMedia(Sdx.ClientServer.CSLib.cp.v1.MediaId id, Sdx.ClientServer.CSLib.cp.v1.MediaInfoComponents components, 
            IServiceConnection serviceConnection, Sdx.ClientServer.CSLib.cp.v1.MediaSearchFlags flags = Sdx.ClientServer.CSLib.cp.v1.MediaSearchFlags.SearchAllQuarantined);

        /// <summary>
        /// Returns the MediaInfo after the update; the Guid array lists pending requests to remove
        /// at the same time.
        /// </summary>
        Sdx.ClientServer.CSLib.cp.v1.MediaInfo UpdateProperties(Sdx.ClientServer.CSLib.cp.v1.MediaId id, Sdx.ClientServer.CSLib.cp.v1.MediaProperties properties, System.Guid[] requestsToDelete, Sdx.ClientServer.CSLib.IServiceConnection serviceConnection);

        /// <summary>
        /// Changes the status of the media on the given connection and returns its MediaInfo as it
        /// stands after the change.
        /// </summary>
        Sdx.ClientServer.CSLib.cp.v1.MediaInfo SetStatus(Sdx.ClientServer.CSLib.cp.v1.MediaId id, Sdx.ClientServer.CSLib.cp.v1.MediaStatus status, Sdx.ClientServer.CSLib.IServiceConnection serviceConnection);
        
        /// <summary>
        /// Searches history with a query filter and no service connection, unlike FindMedia.
        /// </summary>
        MediaSearchHistoryResult SearchMediaHistory(MediaId id, Query filter, Sdx.ClientServer.CSLib.cp.v1.MediaSearchFlags flags);
        
        /// <summary>
        /// Format strings used to render media history events as text.
        /// </summary>
        EventFormatStringsPolicy EventFormatStringsPolicy { get; }
    }
}
