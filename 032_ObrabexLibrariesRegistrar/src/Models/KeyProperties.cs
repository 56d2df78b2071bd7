/*
 * Immutable holder for a key's name, value, description and location, set only through the
 * constructor; no argument is checked, so any of them may be null.
 */
namespace Obrabex.Libraries.Registrar.Models
{
    public class KeyProperties
    {
        public string Name { get; }
        public string Value { get; }
        public string Description { get; }
        public string Location { get; }

        public KeyProperties(string name, string value, string description, string location)
        {
            Name = name;
            Value = value;
            Description = description;
            Location = location;
        }
    }
}
