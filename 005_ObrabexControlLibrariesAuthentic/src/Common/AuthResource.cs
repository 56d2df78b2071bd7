/*
 * Wraps a resource name, stored unchecked at construction and read-only afterward.
 */
namespace Obrabex.ControlLibraries.Authentication.Common
{
    public class AuthResource
    {
        public AuthResource(string name)
        {
            Name = name;
        }

        public string Name
        {
            get;
        }
    }
}
