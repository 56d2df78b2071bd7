/*
 * Exposes the InteractionResult of a handled interaction.
 */
namespace Obrabex.Sdx.Office.Outlook.SecureMail.Interactions
{
    internal interface IHandleInteraction
    {
        InteractionResult InteractionResult { get; }
    }
}
