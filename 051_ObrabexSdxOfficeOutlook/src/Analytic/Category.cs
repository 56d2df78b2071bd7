/*
 * Numeric areas that analytic events are grouped under when stored.
 */
namespace Obrabex.Sdx.Office.Outlook.Analytic
{
    public enum Category
    {
        Prevent = 1,
        DLP = 2,
        LFT = 3,
        Email = 4,
        Outlook = 5
    }
    
}
