/*
 * Holds a replaceable action that applies a switch label category to an item. Until it is set, the
 * action does nothing.
 */
using System;
using Obrabex.Libraries.SessionRequirements;
using Obrabex.Sdx.Office.Outlook.Wrappers.Interfaces;

namespace Obrabex.Sdx.Office.Outlook.Send.OutlookPerformers
{
    class SwitchLabelPerformer : ISwitchLabelPerformer
    {
        public Action<IRequireClassificationPolicy, ISdxItemWrapper> PerformSwitchLabelCategory { get; set; } = (x, y) => { };
    }
}
