namespace Obrabex.ControlLibraries.SecureMail.Controls
{
    /// <summary>
    /// One choice of an InlineComboBox: a key and the text shown for it.
    /// </summary>
    public sealed class Selection
    {
        public string Key { get; set; }

        public string Value { get; set; }

        public override string ToString() => Value;
    }
}
