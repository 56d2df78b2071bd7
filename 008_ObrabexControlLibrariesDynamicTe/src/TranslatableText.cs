/*
 * A one-way binding with path "[name]" on TranslationSource.Instance, so the text for "Title"
 * comes from that source's indexer.
 */
using System.Windows.Data;

namespace Obrabex.ControlLibraries.DynamicTextControl
{
    public class TranslatableText : Binding
    {
        public TranslatableText(string name)
            : base("[" + name + "]")
        {
            Mode = BindingMode.OneWay;
            Source = TranslationSource.Instance;
        }
    }
}
