namespace Obrabex.Libraries.Registrar.Attribute
{
    /// <summary>
    /// Names the registry entry behind a settings property; read by ExpectedKeys under this exact name.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public sealed class KeyDescription : System.Attribute
    {
        public string Name { get; }
        public string Description { get; }

        public KeyDescription(string name, string description = "")
        {
            Name = name;
            Description = description;
        }
    }
}
