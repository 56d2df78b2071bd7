namespace Obrabex.ControlLibraries.Authentication.Models
{
    /// <summary>
    /// A kind of token failure; instances come only through Create and compare by reference.
    /// </summary>
    public class TokenResultFailedType
    {
        private TokenResultFailedType(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static TokenResultFailedType Create(string name)
        {
            return new TokenResultFailedType(name);
        }
    }
}
