using Obrabex.Libraries.SessionManagement.Requires;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.Office.Outlook.DataContracts;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem.Completors
{
    /// <summary>
    /// Provides properties required by <see cref="SwitchPackagerCompletor"/>
    /// </summary>
    internal sealed class CompletionPackagerProperties : CompletionProperties
    {
        /// <summary>
        /// An Instance of the Switch Gateway Packager. This needs to be wrapped in a using statement.
        /// </summary>
        public SwitchOutlookPackager OutlookPackager {get;}

        /// <summary>
        /// Initialises an instance of this class.
        /// </summary>
        /// <param name="requireClassificationPolicy">A Mechanism to retrieve the Policy DTO for Classification</param>
        /// <param name="itemWrapper">A Wrapped Outlook Item</param>
        /// <param name="requireUserAccountInfo">A Mechanism to retrieve Account Information</param>
        /// <param name="demInfo"> The Data Element Masking Info</param>
        /// <param name="outlookPackager">A Mechanism to preserve any proprietary Outlook Properties or DEM Information.</param>
        public CompletionPackagerProperties(
            IRequireClassificationPolicy requireClassificationPolicy,
            ISdxItemWrapper itemWrapper,
            IRequireUserAccountInfo requireUserAccountInfo,
            DemInfo demInfo,
            SwitchOutlookPackager outlookPackager)
        : base(requireClassificationPolicy, itemWrapper, requireUserAccountInfo, demInfo)
        {
            // This property takes ownership of the packager, and SwitchPackagerCompletor disposes
            // it after Complete runs once.
            OutlookPackager = outlookPackager;
        }
    }
}
