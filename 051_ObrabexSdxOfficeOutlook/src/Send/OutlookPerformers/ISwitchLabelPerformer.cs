/*
 * Holds a settable Action over IRequireClassificationPolicy and ISdxItemWrapper, so the behaviour
 * is supplied by assigning a delegate rather than by overriding a method.
 */
using Obrabex.ControlLibraries.SecureMail;
using Obrabex.Libraries.Core;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.Send.OutlookPerformers
{
    internal interface ISwitchLabelPerformer
    {
        System.Action<IRequireClassificationPolicy, ISdxItemWrapper> PerformSwitchLabelCategory { get; set; }
    }
}
