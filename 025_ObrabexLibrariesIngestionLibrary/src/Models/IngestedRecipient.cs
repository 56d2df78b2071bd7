/*
 * Holds one recipient's name and address, fixed at construction; neither value is checked for
 * null.
 */
namespace Obrabex.Libraries.IngestionLibrary.Models
{
    public sealed class IngestedRecipient
    {
        public string Name { get; }

        public string Address { get; }

        public IngestedRecipient(string name, string address)
        {
            Name = name;
            Address = address;
        }
    }
}
