/*
 * Holds a single caption that defaults to empty, which the common builder treats as hidden.
 */
namespace Obrabex.ControlLibraries.UserDialogs.Mediator.Models
{
    public sealed class Button
    {
        public string Text { get; set; } = "";
    }
}
