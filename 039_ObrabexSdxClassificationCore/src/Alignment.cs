/*
 * Lists the horizontal alignment options.
 */
namespace Obrabex.Sdx.ClassificationCore
{
    public enum Alignment
    {
        Left,
        Center,
        /// <summary>
        /// Alias of Center, so both spellings give one value.
        /// </summary>
        Centre = Center,
        Right
    }
}
