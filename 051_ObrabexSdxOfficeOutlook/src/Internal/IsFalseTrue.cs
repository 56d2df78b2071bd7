namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>Values of the KeepEncrypted setting (default 0 = False), in the order of the name.</summary>
    internal enum IsFalseTrue
    {
        False = 0,
        True = 1,
        Never = 2
    }
}
