/*
 * Contract for reporting authentication button presses from the ribbon or the backstage.
 */
namespace Obrabex.Sdx.Office.Outlook.Analytic.Journey
{
    internal interface IOutlookJourney
    {
        void AuthenticationButtonInRibbonPressed();
        void AuthenticationButtonInBackStagePressed();         
         
    }
}
