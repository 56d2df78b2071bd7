/*
 * A one-way WPF binding whose path is the indexer "[name]" on the shared TranslationSource
 * instance, so bound text follows that entry.
 */
using System.Windows.Data;

namespace Obrabex.ControlLibraries.Authentication.Extensions
{
    internal sealed class ResExtension : Binding
    {
        public ResExtension(string name) : base($"[{name}]")
        {
            Mode = BindingMode.OneWay;
            Source = TranslationSource.Instance;
        }
    }
}
