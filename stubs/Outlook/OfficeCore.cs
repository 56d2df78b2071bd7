// Stand-in for the Office Core ribbon and COM add-in types (Microsoft.Office.Core), not Microsoft's code:
// only the members the add-in calls. Implementations a host can use are in OutlookStandIn.cs.
using System.Collections;

namespace Microsoft.Office.Core
{
    public interface IRibbonControl
    {
        object Context { get; }
        string Id { get; }
        string Tag { get; }
    }

    public interface IRibbonUI
    {
        void Invalidate();
    }

    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface COMAddIn
    {
        bool Connect { get; set; }
        string Description { get; set; }
        string ProgId { get; }
    }

    public interface COMAddIns : IEnumerable
    {
    }
}
