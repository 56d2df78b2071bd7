/*
 * Registers the registrar's services and the MediatR plumbing with an Autofac container and
 * returns the builder, so calls can be chained. LifetimeManager, ProductRequirements and
 * OutlookRegistry are shared singletons built through any constructor, including non-public ones.
 * Mediator and EsiRegistry get a new instance per resolve.
 */
using Autofac;
using Autofac.Builder;
using Autofac.Core.Activators.Reflection;
using Obrabex.Libraries.Registrar.Contract;
using MediatR;

namespace Obrabex.Libraries.Registrar.Extensions.DependencyInjection
{
    public static class ContainerBuilderExtensions
    {
        public static ContainerBuilder AddRegistrar( this ContainerBuilder builder )
        {
            builder.Register<ServiceFactory>( context => 
            {
                // The outer context is valid only during this resolve, so the long-lived
                // IComponentContext is resolved and captured instead.
                var componentContext = context.Resolve<IComponentContext>();
                return t => componentContext.Resolve( t );
            } );

            builder.RegisterType<Mediator>().As<IMediator>();
            builder.RegisterType<LifetimeManager>().As<ILifetimeManager>().SingleInstance().FindConstructorsWith( new AllConstructorFinder() );
            builder.RegisterType<ProductRequirements>().As<IProductRequirements>().SingleInstance().FindConstructorsWith( new AllConstructorFinder() );
            builder.RegisterType<OutlookRegistry>().As<IOutlookRegistry>().SingleInstance().FindConstructorsWith( new AllConstructorFinder() );
            // Pins the constructor that takes a lifetime manager and a mediator, so Autofac never
            // picks another overload.
            builder.RegisterType<EsiRegistry>().As<IEsiRegistry>().UsingConstructor(typeof(ILifetimeManager), typeof(IMediator));

            return builder;
        }
    }
}
