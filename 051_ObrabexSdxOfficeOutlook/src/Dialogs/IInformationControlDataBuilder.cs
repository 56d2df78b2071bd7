/*
 * Declares the builders that turn a security-label request, a tag request, a content string,
 * active DEM info with a title key, or a send-validation message into InformationControlData.
 */
using Obrabex.Sdx.ClientServer.CommonData.ClientPolicies;

namespace Obrabex.Sdx.Office.Outlook.Dialogs
{
    public interface IInformationControlDataBuilder
    {
        InformationControlData FromSecurityRequest(RequestSecurityLabelDetails requestSecurityLabelDetails);
        InformationControlData FromTagRequest(RequestTagDetails requestTagDetails);
        InformationControlData FromContent(string requestTagDetails);
        InformationControlData FromActiveDemInfo(ActiveDEMInfo activeDemInfo, string titleFileReaderKey);
        InformationControlData FromSendValidation(string message);
    }
}
