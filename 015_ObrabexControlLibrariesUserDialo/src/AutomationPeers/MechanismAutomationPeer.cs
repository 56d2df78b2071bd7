using Obrabex.ControlLibraries.UserDialogs.Controls;
using System.Windows.Automation.Peers;

namespace Obrabex.ControlLibraries.UserDialogs.AutomationPeers
{
    /// <summary>
    /// Reports "MechanismControl" as the class name and Spinner as the control type to UI
    /// Automation clients.
    /// </summary>
    internal class MechanismAutomationPeer : FrameworkElementAutomationPeer
    {
        public MechanismAutomationPeer(MechanismControl owner) : base(owner)
        {

        }

        protected override string GetClassNameCore()
        {
            return "MechanismControl";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Spinner;
        }

        /// <summary>
        /// Value pattern requests return null, as this peer does not provide a value; all other
        /// patterns are resolved by the base peer.
        /// </summary>
        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Value)
            {
                return null;
            }
            return base.GetPattern(patternInterface);
        }
    }
}
