/*
 * Registers a named pipeline with Autofac through a fluent chain: Create, then Register to fix the
 * name and pipeline type, then WithFactory and As to add the container entries. The entries
 * resolve one another by derived names; for a name "Mail", the pipeline "MailPipeline" gets
 * executor "MailPipelineExecutor", which gets orchestrator "MailPipelineOrchestrator", which gets
 * "MailQueueFactory". Register must come before WithFactory or As, since those read the stored
 * name.
 */
namespace Obrabex.Sdx.Office.Outlook.Extensions.DependencyInjection
{
    using Autofac;
    using Obrabex.Common.Diagnostics;
    using Obrabex.Libraries.SwitchPackager;
    using Obrabex.Libraries.SwitchPackager.Attributes;
    using Obrabex.Libraries.SwitchPackager.Completors.States;
    using Obrabex.Libraries.SwitchPackager.Diagnostics;
    using Obrabex.Libraries.SwitchPackager.Pipelines;
    using System;
    using System.Collections.Generic;

    internal sealed class PipelineRegistration : IPipelineRegistration
    {
        private readonly ContainerBuilder _builder;
        private string _name;
        /// <summary>
        /// Read when the container builds the pipeline, not when it is registered.
        /// </summary>
        private Type _type;

        public static PipelineRegistration Create(ContainerBuilder builder)
        {
            return new PipelineRegistration(builder);
        }

        private PipelineRegistration(ContainerBuilder builder) => _builder = builder;

        /// <summary>
        /// Only records the name and type; no container entry is made until WithFactory or As runs.
        /// </summary>
        public PipelineRegistration Register<T>(string name) where T : IPipeline
        {
            _type = typeof(T);
            _name = name;
            return this;
        }

        /// <summary>
        /// Registers T as the queue factory that the orchestrator resolves as name plus
        /// "QueueFactory".
        /// </summary>
        public PipelineRegistration WithFactory<T>() where T : IPipelineQueueFactory
        {
            ((IPipelineRegistration)this).RegisterQueueFactory<T>(_builder, _name);
            return this;
        }

        /// <summary>
        /// additionalOperation is the registration name of one extra IPipelineOperation that the
        /// orchestrator appends after the supported operations.
        /// </summary>
        public PipelineRegistration As<T>(string additionalOperation) where T : IPipeline
        {
            ((IPipelineRegistration)this).RegisterPipeline<T>(_builder, _name);
            ((IPipelineRegistration)this).RegisterExecutor<PipelineOperationExecutor>(_builder, _name);
            ((IPipelineRegistration)this).RegisterOrchestrator<PipelineOrchestrator>(_builder, _name, additionalOperation);

            return this;
        }

        /// <summary>
        /// Same as the other As overload with an empty operation name, so the orchestrator adds no
        /// extra operation.
        /// </summary>
        public PipelineRegistration As<T>() where T : IPipeline
        {
            ((IPipelineRegistration)this).RegisterPipeline<T>(_builder, _name);
            ((IPipelineRegistration)this).RegisterExecutor<PipelineOperationExecutor>(_builder, _name);
            ((IPipelineRegistration)this).RegisterOrchestrator<PipelineOrchestrator>(_builder, _name, string.Empty);

            return this;
        }

        void IPipelineRegistration.RegisterPipeline<T>(ContainerBuilder builder, string name)
        {
            builder
                .Register((c, z) =>
                {
                    // The pipeline type must have a constructor that takes the executor as its
                    // only argument, or this call throws at resolve time.
                    var p = (T)Activator.CreateInstance(
                        _type,
                        c.ResolveNamed<IPipelineOperationExecutor>(name + "PipelineExecutor"));

                    // Passing false reads only enricher attributes declared on the type itself,
                    // not on its base types; each attribute's Name picks a named
                    // IPipelineEnricher.
                    foreach (PipelineEnricherAttribute attribute in _type.GetCustomAttributes(
                        typeof(PipelineEnricherAttribute),
                        false))
                    {
                        p.WithEnricher(c.ResolveNamed<IPipelineEnricher>(attribute.Name));
                    }

                    return p;
                })
                .Named<T>(name + "Pipeline")
                .InstancePerLifetimeScope();
        }

        void IPipelineRegistration.RegisterExecutor<T>(ContainerBuilder builder, string name)
        {
            // Each lifetime scope gets one executor, built with the orchestrator registered under
            // the same name.
            builder
                .Register((c, z) =>
                    new PipelineOperationExecutor(
                        c.Resolve<ITraceSource<SwitchPackagerTraceCodes>>(),
                        c.ResolveNamed<IPipelineOrchestrator>(name + "PipelineOrchestrator"),
                        c.Resolve<IOperationCompleteFinisher>()))
                .Named<IPipelineOperationExecutor>(name + "PipelineExecutor")
                .InstancePerLifetimeScope();
        }

        void IPipelineRegistration.RegisterOrchestrator<T>(ContainerBuilder builder, string name, string additionalOperation)
        {
            builder
                .Register((c, z) =>
                {
                    var operations = new List<IPipelineOperation>();
                    // Supported operations come first, so any extra operation runs in the list
                    // after them.
                    operations.AddRange(c.Resolve<ISupportedOperation>().SupportedOperations);

                    if (!string.IsNullOrEmpty(additionalOperation))
                    {
                        operations.Add(c.ResolveNamed<IPipelineOperation>(additionalOperation));
                    }

                    // Fails at resolve time if no queue factory was registered under this name
                    // through WithFactory.
                    return new PipelineOrchestrator(c.ResolveNamed<IPipelineQueueFactory>(name + "QueueFactory"))
                        .WithOperations(operations);
                })
                .Named<IPipelineOrchestrator>(name + "PipelineOrchestrator")
                .InstancePerLifetimeScope();
        }

        void IPipelineRegistration.RegisterQueueFactory<T>(ContainerBuilder builder, string name)
        {
            builder
                .RegisterType<T>()
                .Named<IPipelineQueueFactory>(name + "QueueFactory")
                .InstancePerLifetimeScope();
        }
    }
}
