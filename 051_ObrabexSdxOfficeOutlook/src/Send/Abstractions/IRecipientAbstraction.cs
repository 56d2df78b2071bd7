/*
 * A recipient with a settable integer Type and a Resolve method that returns a bool.
 */
namespace Obrabex.Sdx.Office.Outlook.Send.Abstractions
{
    internal interface IRecipientAbstraction
    {
        bool Resolve();
        int Type { get; set; }
    }
}
