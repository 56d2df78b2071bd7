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
        /// Only Value pattern requests are answered with this peer; the rest defer to the base
        /// peer.
        /// </summary>
        public override object GetPattern(PatternInterface patternInterface)
        {
            if (patternInterface == PatternInterface.Value)
            {
                return this;
            }
            return base.GetPattern(patternInterface);
        }
    }
}
