/*
 * Two progress form styles, white or coloured, fixed as 0 and 1.
 */
namespace Obrabex.Sdx.Office.Outlook.Legacy
{
    public enum ProgressFormMode
    {
        White = 0,
        Coloured = 1
    }
}
