using Obrabex.ControlLibraries.UserDialogs.Controls;
using System.Windows.Automation.Peers;

namespace Obrabex.ControlLibraries.UserDialogs.AutomationPeers
{
    /// <summary>
    /// Gives screen readers the class name "ClassificationControl" and the Spinner control type,
    /// not the generic ones the base peer reports.
    /// </summary>
    internal class ClassificationAutomationPeer : FrameworkElementAutomationPeer
    {
        public ClassificationAutomationPeer(ClassificationControl owner) : base(owner)
        {

        }

        protected override string GetClassNameCore()
        {
            return "ClassificationControl";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Spinner;
        }

        /// <summary>
        /// Value pattern requests return null, as this peer does not provide a value; every other
        /// pattern falls through to the base peer.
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
