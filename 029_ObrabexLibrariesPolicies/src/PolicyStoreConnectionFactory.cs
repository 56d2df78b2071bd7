/*
 * Internal implementation of IPolicyStoreConnectionFactory that declares no members of its own.
 */
namespace Obrabex.Libraries.Policies
{
   internal class PolicyStoreConnectionFactory : IPolicyStoreConnectionFactory
    {
    }
}
