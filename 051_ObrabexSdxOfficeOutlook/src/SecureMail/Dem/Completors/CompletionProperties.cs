/*
 * Immutable bundle of the classification policy source, the item, the user account source and the
 * DEM result, handed to a DemCompletor so that Complete can read them. The constructor stores each
 * value as given, without null checks.
 */
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;
using Obrabex.Sdx.Office.Outlook.DataContracts;

namespace Obrabex.Sdx.Office.Outlook.SecureMail.Dem.Completors
{
    internal class CompletionProperties
    {
        public IRequireClassificationPolicy RequireClassificationPolicy { get; }
        public ISdxItemWrapper ItemWrapper { get; }
        public IRequireUserAccountInfo RequireUserAccountInfo { get; }
        public DemInfo DemInfo { get; }

        public CompletionProperties(
            IRequireClassificationPolicy requireClassificationPolicy, 
            ISdxItemWrapper itemWrapper, 
            IRequireUserAccountInfo requireUserAccountInfo, 
            DemInfo demInfo)
        {
            RequireClassificationPolicy = requireClassificationPolicy;
            ItemWrapper = itemWrapper;
            RequireUserAccountInfo = requireUserAccountInfo;
            DemInfo = demInfo;
        }
    }
}
