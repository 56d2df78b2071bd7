/*
 * Contract for a DLP response: a security label id, tags and the selected data exchange mechanism.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;
using System.Collections.Generic;

namespace Obrabex.Libraries.SwitchPackager
{
    public interface IDlpResponse
    {
        string SecurityLabelId { get; }
        IEnumerable<string> Tags { get; }
        DataExchangeMechanism SelectedMechanism { get; }
    }
};
