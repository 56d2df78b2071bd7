/*
 * Registers pipeline executors, queue factories, pipelines and orchestrators by name in an Autofac
 * ContainerBuilder. Generic constraints restrict each method to its pipeline type, and the
 * orchestrator method also takes an additional operation name.
 */
using Autofac;
using Obrabex.Libraries.SwitchPackager.Pipelines;

namespace Obrabex.Sdx.Office.Outlook
{
    internal interface IPipelineRegistration
    {
        void RegisterExecutor<T>(ContainerBuilder builder, string name) where T : IPipelineOperationExecutor;
        void RegisterQueueFactory<T>(ContainerBuilder builder, string name) where T : IPipelineQueueFactory;
        void RegisterPipeline<T>(ContainerBuilder builder, string name) where T : IPipeline;
        void RegisterOrchestrator<T>(ContainerBuilder builder, string name, string additionalOperation);
    }
}
