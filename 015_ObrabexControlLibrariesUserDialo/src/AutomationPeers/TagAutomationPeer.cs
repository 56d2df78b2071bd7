using Obrabex.ControlLibraries.UserDialogs.Controls;
using System.Windows.Automation.Peers;

namespace Obrabex.ControlLibraries.UserDialogs.AutomationPeers
{
    /// <summary>
    /// Reports "TagControl" and the Spinner control type to UI Automation clients.
    /// </summary>
    internal class TagAutomationPeer : FrameworkElementAutomationPeer
    {
        public TagAutomationPeer(TagControl owner) : base(owner)
        {

        }

        protected override string GetClassNameCore()
        {
            return "TagControl";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Spinner;
        }

        /// <summary>
        /// Value pattern requests return null, as this peer does not provide a value; the rest defer
        /// to the base peer.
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
