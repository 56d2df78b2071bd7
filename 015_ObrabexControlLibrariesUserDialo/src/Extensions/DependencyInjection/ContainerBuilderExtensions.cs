namespace Obrabex.ControlLibraries.UserDialogs.Extensions.DependencyInjection
{
    using Autofac;
    using Obrabex.ControlLibraries.UserDialogs.Factories;
    using Obrabex.ControlLibraries.UserDialogs.Mediator.Messages;
    using MediatR;

    /// <summary>
    /// Extensions for <see cref="ContainerBuilder"/>.
    /// </summary>
    public static class ContainerBuilderExtensions
    {
        /// <summary>
        /// Registers the user dialog services.
        /// </summary>
        /// <param name="builder">The container builder.</param>
        /// <returns>The container builder.</returns>
        public static ContainerBuilder AddUserDialogs(this ContainerBuilder builder)
        {
            // Registers the listeners (each under its closed IRequestHandler/INotificationHandler interface)
            // and the other types of this assembly that can be created (a public constructor) as single instances
            builder.RegisterAssemblyTypes(typeof(ContainerBuilderExtensions).Assembly).Where(t => t.GetConstructors().Length > 0).AsImplementedInterfaces().SingleInstance();

            // Lets MediatR resolve handlers from the container at run time.
            builder.Register<ServiceFactory>(context =>
            {
                // Resolves the component context again because the context passed to this lambda
                // must not be kept after registration.
                var c = context.Resolve<IComponentContext>();
                return t => c.Resolve(t);
            });

            // One mediator per lifetime scope, while the listeners it drives are single instances.
            builder.RegisterType<Mediator>()
                .As<IMediator>()
                .InstancePerLifetimeScope();

            return builder;
        }
    }
}
