using Autofac;
using CommonServiceLocator;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Obrabex.Sdx.Office.Outlook.Internal
{
    /// <summary>
    /// Lets ServiceLocator.Current resolve from the built container.
    /// </summary>
    internal sealed class AutofacServiceLocator(ILifetimeScope scope) : ServiceLocatorImplBase
    {
        protected override object DoGetInstance(Type serviceType, string key) =>
            key == null ? scope.Resolve(serviceType) : scope.ResolveNamed(key, serviceType);

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType) =>
            ((IEnumerable)scope.Resolve(typeof(IEnumerable<>).MakeGenericType(serviceType))).Cast<object>();
    }
}
