/*
 * Plugs the file operations library into an Autofac container: Register passes the given builder
 * to AddFileOperations, which adds every service registration.
 */
using Autofac;
using Obrabex.Libraries.Bootstrapper.Contracts;
using Obrabex.Libraries.FileOperations.Extensions.DependencyInjection;

namespace Obrabex.Libraries.FileOperations
{
    // ReSharper disable once UnusedMember.Global
    public class Bootstrapper : IObrabexDiscoverable
    {
        public void Register(ContainerBuilder builder)
        {
            builder.AddFileOperations();
        }
    }
}
