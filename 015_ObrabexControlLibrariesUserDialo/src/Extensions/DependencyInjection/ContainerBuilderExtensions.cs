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
            // Handlers
            builder.RegisterType<IRequestHandler<DlpSecurityMessage, bool>>().As<IRequestHandler<DlpSecurityMessage, bool>>();
            // Each handler is registered against its own closed IRequestHandler interface, one per
            // message type, so MediatR finds exactly one handler per request.
            builder.RegisterType<IRequestHandler<DlpQuestionMessage, bool>>().As<IRequestHandler<DlpQuestionMessage, bool>>();
            builder.RegisterType<IRequestHandler<DlpMechanismMessage, bool>>().As<IRequestHandler<DlpMechanismMessage, bool>>();
            builder.RegisterType<IRequestHandler<DlpInformationMessage, bool>>().As<IRequestHandler<DlpInformationMessage, bool>>();
            builder.RegisterType<IRequestHandler<GeneralDisplayMessage, bool>>().As<IRequestHandler<GeneralDisplayMessage, bool>>();
            builder.RegisterType<IRequestHandler<GeneralDisplayErrorMessage, bool>>().As<IRequestHandler<GeneralDisplayErrorMessage, bool>>();
            builder.RegisterType<IRequestHandler<DlpErrorMessage, bool>>().As<IRequestHandler<DlpErrorMessage, bool>>();
            builder.RegisterType<IRequestHandler<RbpConnectionWarningMessage, bool>>().As<IRequestHandler<RbpConnectionWarningMessage, bool>>();
            builder.RegisterType<IRequestHandler<MessageRestrictionsMessage, bool>>().As<IRequestHandler<MessageRestrictionsMessage, bool>>();
            builder.RegisterType<IRequestHandler<SendValidationMessage, bool>>().As<IRequestHandler<SendValidationMessage, bool>>();

            // Registers the listeners and other types of this assembly as single instances
            builder.RegisterAssemblyTypes(typeof(ContainerBuilderExtensions).Assembly).AsImplementedInterfaces().SingleInstance();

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
