/*
 * Lists the two font weights: Normal (0) and Bold (1).
 */
namespace Obrabex.Sdx.ClassificationCore
{
    public enum FontWeight
    {
        Normal,
        Bold
    }
}
