using Obrabex.Sdx.ClientServer.CSLib.cp.v1;

namespace Obrabex.Libraries.SessionRequirements
{
    /// <summary>
    /// Interface for the dependencies of searching for media packages.
    /// 
    /// Should be implemented over the NamedChannel invocation of method SearchForMedia, that has the signature:
    ///
    /// void SearchForMedia(
    ///     MediaSearchRequest request,
    ///     MediaInfoComponents components,
    ///     Action SearchForMediaComplete(MediaSearchResult result))
    /// </summary>
    public interface IRequirePackageSearch
    {
        /// <summary>
        /// Searches for media packages matching the given criteria.
        /// 
        /// Should be implemented over the NamedChannel invocation of method SearchForMedia.
        /// </summary>
        /// <param name="query">search criteria.</param>
        /// <param name="mediaInfoComponent">mediaInfoComponent which contains criteria of what should be returned as part of the search result.</param>
        /// <param name="mediaSearchFlag">mediaSearchflag which contains criteria to search in conversations or to search in sent mails.</param>
        /// <returns>The result of the search operation</returns>
        MediaSearchResult Search(
            Sdx.ClientServer.CommonData.Search.Query query,
            MediaInfoComponents mediaInfoComponent,
            MediaSearchFlags mediaSearchFlag);
    }
}
