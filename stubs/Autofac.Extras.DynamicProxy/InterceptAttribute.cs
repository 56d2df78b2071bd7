// Stand-in for Autofac.Extras.DynamicProxy (not served here): only the InterceptAttribute that 033 reads in EnableInterfaceInterceptors2.
using System;

namespace Autofac.Extras.DynamicProxy
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    public sealed class InterceptAttribute : Attribute
    {
        public InterceptAttribute(string interceptorServiceName) => InterceptorServiceName = interceptorServiceName;

        public string InterceptorServiceName { get; }
    }
}
