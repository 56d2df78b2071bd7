/*
 * Looks up translated text by key and formats it with arguments.
 */
namespace Obrabex.ControlLibraries.DynamicTextControl.Contract
{
    public interface IObrabexFileReader
    {
        string this[string key] { get; }

        string ReplaceWithParameters(string resourceName, params object[] arguments);
    }
}
