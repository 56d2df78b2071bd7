/*
 * Represents a policy failure kind as an unchangeable name that can be created only through the
 * static factory.
 */
namespace Obrabex.Libraries.Policies.Models
{
    public class PolicyFailureType
    {
        private PolicyFailureType(string name)
        {
            Name = name;
        }
        
        public string Name { get; }

        /// <summary>
        /// Each call returns a new instance, so two calls with the same name give objects that
        /// compare unequal.
        /// </summary>
        public static PolicyFailureType Create(string name)
        {
            return new PolicyFailureType(name);
        }
    }
}
