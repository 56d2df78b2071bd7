/*
 * Two progress dot shapes, square or round, fixed as 0 and 1.
 */
namespace Obrabex.Sdx.Office.Outlook.Legacy
{
    public enum ProgressDotType
    {
        Square = 0,
        Round = 1
    }
}
