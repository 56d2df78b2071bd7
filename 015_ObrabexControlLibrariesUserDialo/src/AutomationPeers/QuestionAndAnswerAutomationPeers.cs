using Obrabex.ControlLibraries.UserDialogs.Controls;
using System.Windows.Automation.Peers;

namespace Obrabex.ControlLibraries.UserDialogs.AutomationPeers
{
    /// <summary>
    /// Unlike the other dialog peers, this one is public and reports Edit, not Spinner, as its
    /// control type.
    /// </summary>
    public class QuestionAndAnswerAutomationPeers : FrameworkElementAutomationPeer
    {
        public QuestionAndAnswerAutomationPeers(QuestionAndAnswerControl owner) : base(owner)
        {

        }

        protected override string GetClassNameCore()
        {
            return "QuestionAndAnswerControl";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Edit;
        }

        /// <summary>
        /// A Value pattern request returns null, as this peer does not provide a value; any other
        /// pattern is left to the base peer.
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
